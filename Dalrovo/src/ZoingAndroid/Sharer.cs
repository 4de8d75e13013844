/*
 * Shares a level image with its text and link through Android's send chooser. ShareAchievement
 * runs Share at once when the activity's write-storage permission check returns true, and
 * otherwise hands Share to that check as a callback. Share removes earlier images with the same
 * title from the media store, copies the pixel buffer into a bitmap, inserts that bitmap into the
 * media store and sends its URI. When the chooser returns, it deletes those images again and logs
 * the outcome.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Dalrovo.Zoing;
using System;

namespace Dalrovo.ZoingAndroid
{
    public static class Sharer
    {
        /// <summary>
        /// The title is also the key that DeleteShareImagesFromMediaStore searches on, so every
        /// image inserted here carries it.
        /// </summary>
        private const string _ImageTitle = "Zoing Level";

        public static void ShareAchievement(MainActivity activity, ShareInfo info, ZoingLogger logger)
        {
            if (activity.CheckWriteExternalStoragePermissionGranted(() => Share(activity, info, logger)))
            {
                Share(activity, info, logger);
            }
        }

        private static unsafe void Share(MainActivity activity, ShareInfo info, ZoingLogger logger)
        {
            DeleteShareImagesFromMediaStore(activity, _ImageTitle);

            string path;

            using (Bitmap bitmap = Bitmap.CreateBitmap(info.Image.Width, info.Image.Height, Bitmap.Config.Argb8888))
            {
                uint* source = (uint*)info.Image.Buffer.ToPointer();
                uint* destination = (uint*)bitmap.LockPixels().ToPointer();

                // Copies Width*Height 32-bit pixels one to one; a 100x50 image copies 5000 values,
                // so the source buffer must hold at least that many.
                for (int i = 0; i < info.Image.Width * info.Image.Height; i++)
                {
                    *(destination + i) = *(source + i);
                }

                bitmap.UnlockPixels();
                // The stored description is the text and the URL separated by a newline.
                path = MediaStore.Images.Media.InsertImage(activity.BaseContext.ContentResolver, bitmap, _ImageTitle, string.Format("{0}{1}{2}", info.Text, System.Environment.NewLine, info.Url));
            }

            Intent intent = new Intent(Intent.ActionSend)
                .SetType("*/*")
                .PutExtra(Intent.ExtraSubject, info.Text)
                .PutExtra(Intent.ExtraText, info.Text + System.Environment.NewLine + info.Url)
                .PutExtra(Intent.ExtraStream, Android.Net.Uri.Parse(path));

            activity.StartActivity(
                MainActivity.ActivityType.ShareViaActionSend,
                Intent.CreateChooser(intent, "Share Zoing level"),
                (Intent data, Result result) =>
                {
                    DeleteShareImagesFromMediaStore(activity, _ImageTitle);
                    // The chosen share target is not known here, so "unknown" is logged, and
                    // success counts only when the result is Ok.
                    logger.LogShareLevelCompletion(info.Level, "unknown", result == Result.Ok);
                });
        }

        private static void DeleteShareImagesFromMediaStore(MainActivity activity, string imageTitle)
        {
            string[] projection = { MediaStore.Images.Media.InterfaceConsts.Id };

            string selection = MediaStore.Images.Media.InterfaceConsts.Title + " = ?";
            string[] selectionArgs = { imageTitle };

            // Use URI "content://media/external/images/media" (EXTERNAL_CONTENT_URI); this will only work on devices with external storage
            Android.Net.Uri imageUri = MediaStore.Images.Media.ExternalContentUri;
            ContentResolver contentResolver = activity.BaseContext.ContentResolver;

            // The ? placeholder in the selection is filled from selectionArgs, so the query
            // matches rows whose title equals imageTitle.
            using (Android.Database.ICursor cursor = contentResolver.Query(imageUri, projection, selection, selectionArgs, null))
            {
                // On an empty result, IsAfterLast is true after MoveToFirst, so the loop body
                // never runs.
                cursor.MoveToFirst();

                while (!cursor.IsAfterLast)
                {
                    long id = cursor.GetLong(cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Id));
                    // Each row's id is appended to the external images URI to build the URI that
                    // is deleted.
                    Android.Net.Uri photoContentUri = ContentUris.WithAppendedId(MediaStore.Images.Media.ExternalContentUri, id);

                    contentResolver.Delete(photoContentUri, null, null);

                    cursor.MoveToNext();
                }
            }
        }
    }
}
