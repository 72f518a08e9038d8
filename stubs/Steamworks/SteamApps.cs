// Stand-in for Steamworks.SteamApps and Steamworks.SteamUtils: the launch command line from STEAM_COMMAND_LINE, no beta branch, no overlay.
using System;

namespace Steamworks
{
    public static class SteamApps
    {
        public static string CommandLine => Environment.GetEnvironmentVariable("STEAM_COMMAND_LINE") ?? string.Empty;

        public static string CurrentBetaName => null;
    }

    public static class SteamUtils
    {
        public static bool IsOverlayEnabled => false;
    }
}
