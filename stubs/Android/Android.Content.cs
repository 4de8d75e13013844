// Stand-in for Mono.Android's Android.Content: the app's context, intents and a content resolver over an in-memory media store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.Res;
using Android.Database;
using Android.Hardware;
using Android.Net;

namespace Android.Content
{
    public class Context
    {
        public const string AudioService = "audio";
        public const string ConnectivityService = "connectivity";
        public const string SensorService = "sensor";

        private static readonly ContentResolver _ContentResolver = new ContentResolver();

        /// <summary>
        /// The app's asset folder: by default the Assets folder beside the running program.
        /// </summary>
        public static string AssetsFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets");

        /// <summary>
        /// The app's private files folder: by default $HOME/.local/share/Zoing.
        /// </summary>
        public static string FilesFolder { get; set; } = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".local", "share", "Zoing");

        public AssetManager Assets => new AssetManager(AssetsFolder);

        public ContentResolver ContentResolver => _ContentResolver;

        public Java.IO.File FilesDir => new Java.IO.File(Directory.CreateDirectory(FilesFolder).FullName);

        public object GetSystemService(string name)
        {
            switch (name)
            {
                case AudioService:
                    return new Android.Media.AudioManager();
                case ConnectivityService:
                    return new ConnectivityManager();
                case SensorService:
                    return new SensorManager();
                default:
                    return null;
            }
        }
    }

    public class Intent
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        private readonly string _action;
        private readonly Android.Net.Uri _data;
        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();
        private string _type;

        public Intent(string action)
        {
            _action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            _action = action;
            _data = uri;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent("android.intent.action.CHOOSER").PutExtra("android.intent.extra.TITLE", title).PutExtra("android.intent.extra.INTENT", target);
        }

        public Intent SetType(string type)
        {
            _type = type;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, Android.Net.Uri value)
        {
            _extras[name] = value;
            return this;
        }

        private Intent PutExtra(string name, Intent value)
        {
            _extras[name] = value;
            return this;
        }

        /// <summary>
        /// Joins the action, data, type and extras with spaces, unlike Android's "Intent { act=...
        /// }" text.
        /// </summary>
        public override string ToString()
        {
            return string.Join(" ", new object[] { _action, _data, _type }.Where(part => part != null).Concat(_extras.Select(pair => string.Format("{0}=[{1}]", pair.Key, pair.Value))));
        }
    }

    /// <summary>
    /// Resolves every query to one in-memory table of rows, each mapping column names to values.
    /// A selection has the form "column = ?".
    /// </summary>
    public class ContentResolver
    {
        private readonly List<Dictionary<string, object>> _rows = new List<Dictionary<string, object>>();
        private long _lastId;

        internal Android.Net.Uri Insert(Android.Net.Uri uri, Dictionary<string, object> row)
        {
            row["_id"] = ++_lastId;
            _rows.Add(row);
            return ContentUris.WithAppendedId(uri, _lastId);
        }

        /// <summary>
        /// Unlike Android, the uri and sortOrder are ignored: every query reads the one table, in
        /// insertion order, and a null projection throws here instead of giving all columns.
        /// </summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            MatrixCursor cursor = new MatrixCursor(projection);
            foreach (Dictionary<string, object> row in _rows.Where(row => Matches(row, selection, selectionArgs)))
            {
                cursor.AddRow(projection.Select(column => row[column]).ToArray());
            }
            return cursor;
        }

        /// <summary>
        /// A uri that does not end in a numeric id throws FormatException here, so a whole
        /// collection cannot be deleted at once as on Android.
        /// </summary>
        public int Delete(Android.Net.Uri uri, string where, string[] selectionArgs)
        {
            // The uri ends with the row's id.
            string text = uri.ToString();
            long id = long.Parse(text.Substring(text.LastIndexOf('/') + 1));
            return _rows.RemoveAll(row => (long)row["_id"] == id && Matches(row, where, selectionArgs));
        }

        private static bool Matches(Dictionary<string, object> row, string selection, string[] selectionArgs)
        {
            return selection == null || Equals(row[selection.Substring(0, selection.IndexOf(" = ?"))], selectionArgs[0]);
        }
    }

    public static class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id)
        {
            return Android.Net.Uri.Parse(contentUri + "/" + id);
        }
    }
}
