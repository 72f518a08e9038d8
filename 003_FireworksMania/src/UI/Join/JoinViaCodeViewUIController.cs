/*
 * Joins a lobby by a typed code and hands it to scene loading as a client. Mod terms must be
 * accepted first. On success the input panel is swapped for a mod loading progress view, and any
 * exception restores the panel and shows the error in a modal.
 */
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using UnityEngine;
using TMPro;
using FireworksMania.Common;
using FireworksMania.Core.Utilities;
using FireworksMania.Core;
using Doozy.Runtime.UIManager.Components;

namespace FireworksMania.UI.Join
{
    public class JoinViaCodeViewUIController : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField _joinCodeInputField = default;
        [SerializeField]
        private GameObject _contentPanelUI = default;
        [SerializeField]
        private GameObject _modLoadingProgressUI = default;

        private void Start()
        {
            _modLoadingProgressUI.SetActive(false);
            _contentPanelUI.SetActive(true);
        }

        /// <summary>
        /// Being async void, nothing awaits this method, so every awaited call sits inside the try
        /// and its exceptions are reported in a popup here.
        /// </summary>
        public async void JoinViaJoinCode()
        {
            // Returns before any network call if terms are not accepted, so the player must press
            // join again after accepting.
            if(!SettingsManager.Instance.ModTermsOfUseAccepted)
            {
                UINotificationManager.Instance.ShowAcceptModIoTermsPopup();
                return;
            }

            Debug.Log($"Start Join Server - '{_joinCodeInputField.text}'");

            try
            {        
                Lobby lobby = await LobbyService.Instance.JoinLobbyByCodeAsync(_joinCodeInputField.text);

                if(lobby != null)
                {
                    _contentPanelUI.SetActive(false);
                    _modLoadingProgressUI.SetActive(true);

                    // The panels are swapped before loading begins so the progress view is visible
                    // during the load; if loading throws, the catch swaps them back.
                    await SceneLoadingManager.Instance.LoadGameAsClientAsync(lobby);
                    return;
                }

                // Reached only when the service returns null instead of throwing.
                UINotificationManager.Instance.ShowOkModalPopup("Unable to join", "No game found with code " + _joinCodeInputField.text, "Ok");
            }
            catch (System.Exception ex)
            {
                UINotificationManager.Instance.ShowOkModalPopup("Error", ex.Message, "Ok");
                Debug.LogException(ex);

                _contentPanelUI.SetActive(true);
                _modLoadingProgressUI.SetActive(false);
            }
        }
    }
}
