/*
 * Turns game events into analytics calls through the inherited LogEvent, each with an event name
 * and string key/value data. GetScreenName builds names from the screen type, and AddLevelInfo
 * adds level details when a Board level is present. Subclasses implement LogBenchmarkData.
 */
using Dalrovo.Zoing.GameUI;
using Dalrovo.Zoing.Levels;
using Dalrovo.Zoing.Screens;
using Dalrovo.Zoing.UI;

namespace Dalrovo.Zoing {
    using System;
    using System.Collections.Generic;
    using Dalrovo.Infrastructure.Analytics;

    public abstract class ZoingLogger : Logger {
        public abstract void LogBenchmarkData(string filename, string text);

        /// <summary>
        /// Tutorial numbers are shown from one, so TutorialNumber 0 gives "Tutorial_1". Boards use
        /// their level number, and the three listed screen types use their class name. Any other
        /// screen type throws, which makes both screen-logging methods throw too.
        /// </summary>
        protected static string GetScreenName(BoardScreen screen) {
            if (screen is Tutorial){
                return string.Format("Tutorial_{0}", ((Tutorial)screen).TutorialNumber + 1);            
            }

            if (screen is Board) {
                return string.Format("Board_{0}", ((Board)screen).Level.Number);
            }

            if (screen is StartScreen || screen is IconImageScreen || screen is LaunchImageScreen)
                return screen.GetType().Name;

            throw new ArgumentOutOfRangeException("screen", "Unknown Screen type: " + screen.GetType());
        }

        public void LogScreenView(BoardScreen screen, string skin) {
            var data = new Dictionary<string, string>() {
                { "Skin", skin },
            };

            // Only a Board has a level, so other screens log just the skin.
            AddLevelInfo(data, (screen as Board)?.Level);

            LogEvent(GetScreenName(screen), data);
        }

        public void LogScreenCompletion(BoardScreen screen, string skin, Dictionary<string, string> timings) {

            // The timings are copied, so the caller's dictionary is left unchanged. A "Skin" key
            // already in timings makes Add throw.
            Dictionary<string, string> data = new Dictionary<string, string>(timings) {
                { "Skin", skin },
            };

            AddLevelInfo(data, (screen as Board)?.Level);

            // For example, a completed level 5 board logs "Done_Board_5".
            LogEvent(string.Format("Done_{0}", GetScreenName(screen)), data);
        }

        public void LogSkin(string skin) {
            LogEvent(string.Format("Skin_{0}", skin), null);
        }

        public void LogOpenWebsite() {
            LogEvent("OpenWebsite", null);
        }

        public void LogShareLevelCompletion(Level level, string activity, bool completed) {

            string scoreString, bestScoreString;
            ScoreSummary.GetScoreString(level.Score, out scoreString, 999, out bestScoreString);

            Dictionary<string, string> data = new Dictionary<string, string>() {
                { "ShareActivity", activity },
                { "ShareCompleted", completed.ToString() },
            };

            AddLevelInfo(data, level);

            LogEvent(string.Format("Share_{0}", level.Number), data);
        }

        /// <summary>
        /// A null level leaves data untouched. Dictionary.Add throws if any of these four keys
        /// already exists. Stars is the integer value of level.Status.
        /// </summary>
        private static void AddLevelInfo(Dictionary<string, string> data, Level level) {
            if (level == null)
                return;

            string scoreString, bestScoreString;
            ScoreSummary.GetScoreString(level.Score, out scoreString, 999, out bestScoreString);

            data.Add("LevelNumber", level.Number.ToString());
            data.Add("LevelId", level.UniqueId);
            data.Add("Score", scoreString);
            data.Add("Stars", ((int)level.Status).ToString());
        }
    }
}
