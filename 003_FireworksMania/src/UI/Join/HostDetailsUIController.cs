/*
 * Fills a host details panel from one server list entry and decides whether the player may join
 * it. Show copies the lobby's public name, description, map and mod count into text fields. It
 * then compares the lobby's recorded game version with the running build's Application.version.
 */
using Doozy.Runtime.UIManager.Components;
using FireworksMania.Common;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace FireworksMania.UI.Join
{
    public class HostDetailsUIController : MonoBehaviour
    {
        /// <summary>
        /// The FormerlySerializedAs attributes let values saved under the listed names still load
        /// into these fields, so Inspector links made under those names are kept.
        /// </summary>
        [Header("Server Fields")]
        [SerializeField]
        [FormerlySerializedAs("_serverNameText")]
        private TextMeshProUGUI _hostNameText = default;
        [SerializeField]
        [FormerlySerializedAs("_serverDescriptionText")]
        private TextMeshProUGUI _hostDescriptionText = default;
        [SerializeField]
        [FormerlySerializedAs("_serverMapNameText")]
        private TextMeshProUGUI _hostMapNameText = default;
        [SerializeField]
        [FormerlySerializedAs("_serverModCountText")]
        private TextMeshProUGUI _hostModCountText = default;
        
        [Header("Info Message Fields")]
        [SerializeField]
        private TextMeshProUGUI _unableToJoinWrongVersionText = default;

        [Header("Buttons")]
        [SerializeField]
        private UIButton _joinButton = default;

        public void Show(ServerListItemData serverListItemData)
        {
            _hostNameText.text = serverListItemData.PublicLobbyData.Name;
            _hostDescriptionText.text = serverListItemData.PublicLobbyData.Description;
            _hostMapNameText.text = "Map: " + serverListItemData.PublicLobbyData.Map;
            _hostModCountText.text = "Mod Count: " + serverListItemData.PublicLobbyData?.ModCount;

            // Any string mismatch shows the warning text and disables the join button, and only an
            // exact match re-enables it. Both branches set both states, so calling Show again for
            // another entry on the same panel never leaves an earlier result behind.
            if (serverListItemData.PublicLobbyData.GameVersion != Application.version)
            {
                _unableToJoinWrongVersionText.gameObject.SetActive(true);
                _joinButton.interactable = false;
            }
            else
            {
                _unableToJoinWrongVersionText.gameObject.SetActive(false);
                _joinButton.interactable = true;
            }
        }
    }
}
