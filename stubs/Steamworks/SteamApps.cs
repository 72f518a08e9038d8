// Stand-in for Steamworks.SteamApps and Steamworks.SteamUtils: no launch command line, no beta branch, no overlay.
namespace Steamworks
{
    public static class SteamApps
    {
        public static string CommandLine => string.Empty;

        public static string CurrentBetaName => null;
    }

    public static class SteamUtils
    {
        public static bool IsOverlayEnabled => false;
    }
}
