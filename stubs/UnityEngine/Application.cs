// Stands in for UnityEngine.Application, Screen, Resolution, SleepTimeout, QualitySettings and
// TouchScreenKeyboard: the player's platform settings, kept and reported as set.
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// Always false, even where Unity reports true when the game runs in the editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static string dataPath { get { return Directory.GetCurrentDirectory().Replace('\\', '/') + "/Pool_Data"; } }

        /// <summary>Sends OnApplicationQuit to the scripts; sets Engine.QuitRequested unless one of them calls CancelQuit.</summary>
        public static void Quit() { Engine.Quit(); }
        public static void CancelQuit() { Engine.quitCancelled = true; }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        static Resolution[] available;

        public static int width { get; private set; }
        public static int height { get; private set; }
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        /// <summary>
        /// This is a fixed list of eight 60 Hz modes, where Unity lists the modes the monitor
        /// supports.
        /// </summary>
        public static Resolution[] resolutions { get { return (Resolution[])available.Clone(); } }

        static Screen() { Reset(); }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The new size takes effect at once, whereas Unity switches resolution only after the
            // current frame ends.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        internal static void Reset()
        {
            width = 1280; height = 720; fullScreen = false; sleepTimeout = SleepTimeout.SystemSetting;
            int[] sizes = { 800, 600, 1024, 768, 1280, 720, 1280, 800, 1366, 768, 1600, 900, 1920, 1080, 1920, 1200 };
            available = new Resolution[sizes.Length / 2];
            for (int i = 0; i < available.Length; i++)
                available[i] = new Resolution { width = sizes[2 * i], height = sizes[2 * i + 1], refreshRate = 60 };
        }
    }

    public static class QualitySettings
    {
        static int level;
        public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
        public static int vSyncCount { get; set; }

        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { level = Mathf.Clamp(index, 0, names.Length - 1); }

        internal static void Reset() { level = 5; vSyncCount = 1; }
        static QualitySettings() { Reset(); }
    }

    public class TouchScreenKeyboard
    {
        /// <summary>No on-screen keyboard on this platform.</summary>
        public static bool visible { get { return false; } }
    }
}
