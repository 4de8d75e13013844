/*
 * Gathers shared game values: one process-wide Random instance, the animation length in frames,
 * and fixed colors and size values for UI elements, text, scores and dot states. All of them are
 * static and set once when the type is initialized.
 */
using Dalrovo.MediaFramework.Graphics;
using System;

namespace Dalrovo.Zoing
{
    public static class Constants
    {
        /// <summary>
        /// Returns the same Random instance on every call, so all callers draw from one shared
        /// sequence.
        /// </summary>
        public static Random Random { get { return _Random; } }
        public static bool HasMode(RunModes mode) { return RunModes.None.HasFlag(mode); }
        /// <summary>
        /// In frames, so one second at 60 frames a second. Half of it is the 30-frame turn of a
        /// widget when the screen rotates.
        /// </summary>
        public static readonly int AnimationDuration = 60;
        #region "UI Element Colors"
        /// <summary>
        /// Each color is built from four float components, and these UI colors keep every component
        /// within 0 to 1.
        /// </summary>
        public static readonly Color ColorSmile = new Color(0.4f, 0.9f, 0.2f, 1.0f);
        public static readonly Color ColorFrown = new Color(0.9f, 0.2f, 0.2f, 1.0f);
        public static readonly Color ColorNeutral = new Color(0.9f, 0.9f, 0.2f, 1.0f);
        public static readonly Color ColorCheckmark = new Color(0.10f, 0.7f, 0.0f, 1.0f);
        public static readonly Color ColorReplay = new Color(0.2f, 0.4f, 0.9f, 1.0f);
        public static readonly Color ColorQuit = new Color(1.0f, 0.2f, 0.2f, 1.0f);
        public static readonly Color ColorLockIcon = new Color(1.0f, 0.4f, 0.3f, 1.0f);
        public static readonly Color ColorLightGrey = new Color(0.8f, 0.8f, 0.8f, 1.0f);
        #endregion
        public static readonly Color ColorAreaBackground = new Color(0.0f, 0.0f, 0.0f, 1.0f);
        public static readonly Color ColorAreaBorder = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        public static readonly Color ColorAreaDim = new Color(0.0f, 0.0f, 0.0f, 0.75f);
        #region "Text Colors"
        public static readonly Color ColorText = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        public static readonly Color ColorFps = new Color(1.0f, 1.0f, 0.6f, 1.0f);
        public static readonly Color ColorTextLevelNumber = new Color(0.6f, 0.6f, 0.9f, 1.0f);
        #endregion
        #region "Score Colors"
        public static readonly float ColorScoreSaturation = 0.6f;
        public static readonly Color ColorScoreTier = new Color(1.0f, 1.0f, 0.8f, 1.0f);
        #endregion
        #region "Dot States"
        /// <summary>
        /// Burning and Frozen each carry a 10.0 component and Evaporating has three 4.0 components,
        /// well past the 0 to 1 range of the other colors.
        /// </summary>
        public static readonly Color ColorBurning = new Color(10.0f, 0.5f, 0.0f, 1.0f);
        public static readonly Color ColorEvaporating = new Color(4.0f, 4.0f, 4.0f, 0.0f);
        public static readonly float SizeEvaporating = 1.75f;
        public static readonly Color ColorFizzling = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        /// <summary>
        /// Has no initializer, so it holds the default value 0f.
        /// </summary>
        public static readonly float SizeFizzling;
        public static readonly Color ColorFrozen = new Color(0.0f, 0.5f, 10.0f, 1.0f);
        #endregion

        private static Random _Random = new Random();
    }
}
