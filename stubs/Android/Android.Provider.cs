// Stand-in for Mono.Android's Android.Provider: the media store's images are rows of the content resolver's in-memory table.
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;

namespace Android.Provider
{
    public static class MediaStore
    {
        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");

                /// <summary>
                /// Keeps the raw pixel bytes in the in-memory table instead of writing an image
                /// file, and never answers null.
                /// </summary>
                public static string InsertImage(ContentResolver cr, Bitmap source, string title, string description)
                {
                    return cr.Insert(ExternalContentUri, new Dictionary<string, object>
                    {
                        { InterfaceConsts.Title, title },
                        { "description", description },
                        { "width", source.Width },
                        { "height", source.Height },
                        { "pixels", source.ToArray() }
                    }).ToString();
                }

                public static class InterfaceConsts
                {
                    public const string Id = "_id";
                    public const string Title = "title";
                }
            }
        }
    }
}
