// Stand-in for Steamworks.SteamFriends: the local user's friends are those named in STEAM_FRIENDS ("id=name" pairs split by ';'); the overlay is not available.
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks.Data;
using UnityEngine;

namespace Steamworks
{
    public static class SteamFriends
    {
#pragma warning disable CS0067 // raised by the Steam client on events outside the game's own calls, none of which happen in-process
        public static event Action<Lobby, SteamId> OnGameLobbyJoinRequested;
        public static event Action<bool> OnGameOverlayActivated;
        public static event Action<Friend, string> OnGameRichPresenceJoinRequested;
        public static event Action<Friend> OnPersonaStateChange;
#pragma warning restore CS0067

        public static IEnumerable<Friend> GetFriends() => Named().Select(x => new Friend(x.Id));

        internal static string NameOf(SteamId id) => Named().FirstOrDefault(x => x.Id == id.Value).Name;

        private static IEnumerable<(ulong Id, string Name)> Named() =>
            (Environment.GetEnvironmentVariable("STEAM_FRIENDS") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Split('=', 2)).Select(x => (ulong.Parse(x[0]), x[1]));

        /// <summary>
        /// Facepunch opens the page in the Steam overlay. This stub passes the URL to
        /// Application.OpenURL and ignores modal.
        /// </summary>
        public static void OpenWebOverlay(string url, bool modal = false)
        {
            Application.OpenURL(url);
        }
    }
}
