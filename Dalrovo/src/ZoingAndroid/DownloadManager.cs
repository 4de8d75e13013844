using System;
using System.Net.Http;
using System.Threading.Tasks;

using Dalrovo.Zoing;

namespace Dalrovo.ZoingAndroid
{
    public static class DownloadManager
    {
        /// <summary>
        /// Downloads the document at the url and answers its text. A failed download is logged and
        /// answers null.
        /// </summary>
        public static async Task<string> DownloadFile(ZoingLogger logger, string url)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    return await client.GetStringAsync(url);
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                logger.LogException(e);
                return null;
            }
        }
    }
}
