/*
 * Holds the lobby name, description, player limit and privacy flag as plain properties that
 * HostViewUIController reads and fills when hosting.
 */
using UnityEngine;
using UnityEngine.Localization;
using FireworksMania.Common;
using FireworksMania.Core.Utilities;

namespace FireworksMania.UI.Host
{
    public class HostSettingsUIController : MonoBehaviour
    {
        public string LobbyName { get; set; }

        public string LobbyDescription { get; set; }

        public int MaxPlayer { get; set; }

        public bool IsPrivateLobby { get; set; }
    }
}
