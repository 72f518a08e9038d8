// Stand-in for Unity's display and cursor settings (Screen, Resolution, DisplayInfo, QualitySettings, Cursor): one 60 Hz window, 1920x1080 until another resolution is set, and Unity's default quality levels, keeping what is set.
using System;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;

        public double value => denominator == 0 ? 0d : (double)numerator / denominator;
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }

        public override string ToString() => $"{width} x {height} @ {Screen.mainWindowDisplayInfo.refreshRate.value}Hz";
    }

    public struct DisplayInfo
    {
        public RefreshRate refreshRate;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        /// <summary>
        /// Unity gives the display's resolution here, which in windowed mode differs from the
        /// window size; this stub gives the size set last.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = width, height = height };

        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 },
        };

        public static DisplayInfo mainWindowDisplayInfo => new DisplayInfo { refreshRate = new RefreshRate { numerator = 60, denominator = 1 } };

        /// <summary>
        /// Unity applies a resolution change when the current frame ends; here the new values show
        /// at once.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public static class QualitySettings
    {
        private static int s_Level = 5;

        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel() => s_Level;

        public static void SetQualityLevel(int index) => s_Level = Math.Clamp(index, 0, names.Length - 1);
    }
}

namespace UnityEngine
{
    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }
}
