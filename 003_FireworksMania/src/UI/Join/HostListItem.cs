/*
 * One row in the host list. Setup writes a lobby's name, author, version, map and player count
 * into its text fields and keeps the entry. SelectServerLobby raises OnServerLobbySelected with
 * that stored entry so a listening list controller can pass the choice on.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace FireworksMania.UI.Join
{
    public class HostListItem : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _serverNameText = default;
        [SerializeField]
        private TextMeshProUGUI _serverAuthorNameText = default;
        [SerializeField]
        private TextMeshProUGUI _serverGameVersionText = default;
        [SerializeField]
        private TextMeshProUGUI _mapNameText = default;
        [SerializeField]
        private TextMeshProUGUI _playerCountText = default;

        /// <summary>
        /// Raised with the entry stored by the last Setup call, or with null if SelectServerLobby
        /// runs before any Setup.
        /// </summary>
        public event Action<ServerListItemData> OnServerLobbySelected;

        private ServerListItemData _serverItemData = default;

        public void Setup(ServerListItemData serverItemData)
        {
            _serverItemData = serverItemData;

            _serverNameText.text = serverItemData.PublicLobbyData.Name;
            _serverAuthorNameText.text = "Author: " + serverItemData.PublicLobbyData.Author;
            _serverGameVersionText.text = "Version: " + serverItemData.PublicLobbyData.GameVersion;

            // A version that differs from Application.version is tinted red so mismatched hosts
            // stand out in the list.
            if (serverItemData.PublicLobbyData.GameVersion != Application.version)
            {
                _serverGameVersionText.color = Color.red;
            }

            _mapNameText.text = serverItemData.PublicLobbyData.Map;
            // Shown as current over maximum; for example, 3 players in an 8-slot lobby gives
            // "3/8".
            _playerCountText.text = $"{serverItemData.Lobby.Players.Count}/{serverItemData.Lobby.MaxPlayers}";
        }

        public void SelectServerLobby()
        {
            OnServerLobbySelected?.Invoke(_serverItemData);
        }
    }
}
