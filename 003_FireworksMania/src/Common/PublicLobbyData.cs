using System;
using UnityEngine;

namespace FireworksMania.Common
{
    /// <summary>
    /// Class representing the CSharp Lobby Data for the PUBLIC information for Lobbies (always visible regardless of if a member or not)
    /// </summary>
    [Serializable]
    public class PublicLobbyData
    {
        /// <summary>
        /// There are two keys, so the game version is stored apart from the rest of the public
        /// data.
        /// </summary>
        public static readonly string PublicLobbyDataKey = "PublicLobbyData";
        public static readonly string PublicLobbyGameVersionDataKey = "PublicLobbyGameVersionData";

        public string Name { get; set; } = "My Server";
        public string Description { get; set; } = "My Fireworks Mania Server";
        public string Author { get; set; } = "Unknown";
        /// <summary>
        /// Defaults to the running build's version, read once when the object is constructed.
        /// </summary>
        public string GameVersion { get; set; } = Application.version;
        public int ModCount { get; set; } = 0;
        public string Map { get; set; } = "Flat";
    }
}
