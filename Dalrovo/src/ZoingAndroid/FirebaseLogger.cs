using Android.Content;
using Android.OS;
using Firebase.Analytics;
using Dalrovo.Zoing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Dalrovo.ZoingAndroid
{
    public class FirebaseLogger : ZoingLogger
    {
        static FirebaseAnalytics _analytics;

        public static void Initialize(Context context)
        {
            if (_analytics == null)
            {
                _analytics = FirebaseAnalytics.GetInstance(context);
            }
        }

        public override void LogLocally(string name, Dictionary<string, string> data)
        {
            Console.WriteLine(
                data == null ?
                    name :
                    name +
                        ": " +
                        string.Join(", ", data.Select(pair => pair.Key + "=" + pair.Value)));
        }

        public override void LogBenchmarkData(string filename, string text) { }

        private Bundle FromDictionary(Dictionary<string, string> dictionary)
        {
            Bundle bundle = new Bundle();

            if (dictionary == null)
            {
                return bundle;
            }

            foreach (KeyValuePair<string, string> pair in dictionary)
            {
                // Keys over 24 characters or values over 36 throw instead of being truncated, so
                // the whole event is dropped by the caller's exception.
                if (pair.Key.Length > 24)
                {
                    throw new ArgumentOutOfRangeException("dictionary", $"Data keys must be no more than 24 characters. Was: {pair.Key}");
                }

                if (pair.Value.Length > 36)
                {
                    throw new ArgumentOutOfRangeException("dictionary", $"Data values must be no more than 36 characters. Was: {pair.Value}");
                }

                bundle.PutString(pair.Key, pair.Value);
            }

            return bundle;
        }

        // When naming events, make sure your event names start with an alphabetic character, but may use an underscore in remaining characters. 
        // Event naming and parameter naming rules apply.Do not use "firebase_" as a prefix for events.Event names must be unique 
        // per event type.If you name a conversion event the same name as a custom event, Google Analytics will treat only one of 
        // these events as a conversion event.

        // Event names cannot have the following prefixes:
        //     - add_
        //     - ga_
        //     - google_
        //     - firebase_

        // Event names can only contain alphanumeric characters and underscores (_).Event names must start with an alphabetic 
        // character.Event names must be no more than 32 characters long.Event names are case-sensitive.
        protected override void DoLogEvent(string name, Dictionary<string, string> data)
        {
            // Checked in order null, length, characters, so an empty name reports a length error
            // rather than a pattern error.
            if (name == null)
            {
                throw new ArgumentNullException("name", "name must not be null.");
            }

            if (name.Length < 1 || name.Length > 32)
            {
                throw new ArgumentOutOfRangeException("name", $"Name must be 1 to 32 characters. Was: {name}");
            }

            // The \w class also admits letters and digits outside ASCII, and a leading digit or
            // underscore passes; the start-with-a-letter and reserved-prefix rules above are not
            // enforced here.
            if (!Regex.IsMatch(name, @"^[\w_]+$"))
            {
                throw new ArgumentException($"Event name must contain only letters, numbers, or underscores. Was: {name}", "name");
            }

            // Requires Initialize to have set the shared instance first; data may be null and then
            // sends an empty bundle.
            _analytics.LogEvent(name, FromDictionary(data));
        }
    }
}
