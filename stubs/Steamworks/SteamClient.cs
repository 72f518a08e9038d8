// Stand-in for the Steam client API (Steamworks.SteamClient): starts at once with a local user whose id and name come from STEAM_USER_ID / STEAM_USER_NAME or the OS user.
using System;

namespace Steamworks
{
    public static class SteamClient
    {
        private const ulong IndividualAccountBase = 76561197960265728UL;

        public static bool IsValid { get; private set; }

        public static bool IsLoggedOn => IsValid;

        public static uint AppId { get; private set; }

        public static SteamId SteamId { get; private set; }

        public static string Name { get; private set; }

        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            if (IsValid)
            {
                throw new Exception("Calling SteamClient.Init but is already initialized");
            }

            string name = Environment.GetEnvironmentVariable("STEAM_USER_NAME");
            Name = string.IsNullOrEmpty(name) ? Environment.UserName : name;
            // Steam gives the id of the logged-in account. This stub uses STEAM_USER_ID when it
            // parses, otherwise IndividualAccountBase plus the Fnv1a hash of Name, so one name
            // always gives one id.
            SteamId = ulong.TryParse(Environment.GetEnvironmentVariable("STEAM_USER_ID"), out ulong id) ? id : IndividualAccountBase + Fnv1a(Name);
            AppId = appid;
            IsValid = true;
        }

        public static void Shutdown()
        {
            IsValid = false;
        }

        private static uint Fnv1a(string text)
        {
            uint hash = 2166136261;
            foreach (char c in text)
            {
                hash = (hash ^ c) * 16777619;
            }
            return hash;
        }
    }
}
