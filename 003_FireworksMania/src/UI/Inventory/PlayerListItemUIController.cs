/*
 * Drives one row of the player list for a single connected player. Setup stores the player data
 * and fills the name and id labels. It shows teleport only for other players, and kick and ban
 * only when this instance is the server and the row is not the local player. It also hooks
 * participant join and leave events on BelleliaVoiceManager. If the player is already a
 * participant, it runs the join handler at once, so a row created late starts in the same state as
 * one that saw the join. The public methods act on the stored data or on _participant; the voice
 * ones do nothing while no participant is set.
 */
using System.Linq;
using DG.Tweening;
using Doozy.Runtime.UIManager.Components;
using FireworksMania.Core.Utilities;
using FireworksMania.Common;
using TMPro;
using Unity.Netcode;
using Unity.Services.Bellelia;
using UnityEngine;
using Signals = Doozy.Runtime.Signals;

namespace FireworksMania.UI.Inventory
{
    public partial class PlayerListItemUIController : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _playerNameText;
        [SerializeField] private TextMeshProUGUI _playerClientNetworkIdText;

        [Header("Host controls")]
        [SerializeField] private Doozy.Runtime.UIManager.Components.UIButton _kickPlayerButton;
        [SerializeField] private Doozy.Runtime.UIManager.Components.UIButton _banPlayerButton;

        [Header("General controls")]
        [SerializeField] private Doozy.Runtime.UIManager.Components.UIButton _teleportToPlayerButton;

        [Header("Communication")]
        [SerializeField] private GameObject _playerCommunicationContainer;
        [SerializeField] private Doozy.Runtime.UIManager.Components.UISlider _playerVolumeSlider;
        [SerializeField] private Doozy.Runtime.UIManager.Components.UIToggle _playerMutedToggle;

        /// <summary>
        /// Throttle for TeleportToPlayer: since the last-teleport time starts at 0, every request
        /// before Time.time reaches 2 seconds is rejected.
        /// </summary>
        private const float _minTimeBetweenTeleportInSeconds = 2f;
        private float _timeOfLastTeleportInSeconds;
        
        /// <summary>
        /// Assigned by Setup and read by IsLocalClient, teleport, kick and ban, so Setup must run
        /// before any of them.
        /// </summary>
        ConnectedPlayerData _data;

        private BelleliaParticipant _participant;

        private void Awake()
        {
            // Each serialized reference is checked in Awake, before Setup can dereference it.
            _playerNameText.CheckNotNull(this);
            _playerClientNetworkIdText.CheckNotNull(this);
            _kickPlayerButton.CheckNotNull(this);
            _banPlayerButton.CheckNotNull(this);
            _teleportToPlayerButton.CheckNotNull(this);
            _playerVolumeSlider.CheckNotNull(this);
            _playerMutedToggle.CheckNotNull(this);
            _playerCommunicationContainer.CheckNotNull(this);
        }

        public void Setup(ConnectedPlayerData data)
        {
            _data = data;
            _playerNameText.text = data.Username.ToString();
            _playerClientNetworkIdText.text = $"ID:{data.ClientNetworkId}";
       
            // The local player's own row gets no teleport, kick or ban. A remote row on the server
            // gets all three, and a remote row on a client gets teleport only.
            _teleportToPlayerButton.gameObject.SetActive(!IsLocalClient());
            _kickPlayerButton.gameObject.SetActive(NetworkManager.Singleton.IsServer && !IsLocalClient());
            _banPlayerButton.gameObject.SetActive(NetworkManager.Singleton.IsServer && !IsLocalClient());
            
            HidePlayerCommunicationControls();
            
            // Subscribe to bellelia voice channel changes for participant joining/leaving
            BelleliaVoiceManager.Instance.OnParticipantJoinedChannel += BelleliaVoiceManagerOnParticipantJoinedChannel;
            BelleliaVoiceManager.Instance.OnParticipantLeftChannel += BelleliaVoiceManagerOnParticipantLeftChannel;

            // Setup any existing participants already in our voice channel
            var participant = BelleliaVoiceManager.Instance.GetParticipant(data.ClientNetworkId);
            if (participant != null)
            {
                BelleliaVoiceManagerOnParticipantJoinedChannel(participant);
            }
        }
        
        private void OnDestroy()
        {
            // Only clean up events if the GameObject is NOT being destroyed because the app is quitting.
            if (BelleliaVoiceManager.Instance != null)
            {
                BelleliaVoiceManager.Instance.OnParticipantJoinedChannel -= BelleliaVoiceManagerOnParticipantJoinedChannel;
                BelleliaVoiceManager.Instance.OnParticipantLeftChannel -= BelleliaVoiceManagerOnParticipantLeftChannel;
            }
        }

        private bool IsLocalClient()
        {
            return _data.ClientNetworkId == NetworkManager.Singleton.LocalClientId;
        }

        #region User controls
        
        public void SetPlayerVolume(int volume)
        {
            if (_participant != null)
            {
                if (_participant.ParticipantTapAudioSource.OrNull() != null)
                {
                    // The slider runs 0–100 and the audio source 0–1, so a slider value of 75 sets
                    // a volume of 0.75.
                    _participant.ParticipantTapAudioSource.volume = _playerVolumeSlider.value / 100.0f;
                }
            }
        }
        
        public void MutePlayerLocally()
        {
            if (_participant != null)
            {
                _participant.MutePlayerLocally();
            }
        }
        
        public void UnmutePlayerLocally()
        {
            if (_participant != null)
            {
                _participant.UnmutePlayerLocally();
            }
        }
        
        public void TeleportToPlayer()
        {
            // Prevent spamming
            if (Time.time - _timeOfLastTeleportInSeconds < _minTimeBetweenTeleportInSeconds)
            {
                // Ignore as we're requesting things too quickly and spamming
                return;
            }
            // The timer is updated only for accepted requests. One accepted at 10.0 s blocks
            // further requests until 12.0 s, even if no matching character is then found.
            _timeOfLastTeleportInSeconds = Time.time;
            
            // Only active objects are searched; the first character whose OwnerClientId matches
            // this row's player is the target, and if none matches nothing moves.
            object[] objects = FindObjectsOfType(typeof(FMCharacterController), false);
            FMCharacterController fmCharacterController =
                objects.Cast<FMCharacterController>().ToList().FirstOrDefault(x => x.OwnerClientId == _data.ClientNetworkId);

            if (fmCharacterController.OrNull() != null)
            {
                // The local player is placed two units in front of the target and given the
                // target's rotation.
                var targetPosition = fmCharacterController.transform.position + fmCharacterController.transform.forward * 2.0f;
                NetworkManager.Singleton.LocalClient.PlayerObject.GetComponent<FMCharacterController>().SetPositionAndRotation(targetPosition, fmCharacterController.transform.rotation, true);
            }
        }
        
        private void ShowPlayerCommunicationControls()
        {
            if (_playerCommunicationContainer.OrNull() != null)
            {
                _playerCommunicationContainer.SetActive(true);
            }
        }

        private void HidePlayerCommunicationControls()
        {
            if (_playerCommunicationContainer.OrNull() != null)
            {
                _playerCommunicationContainer.SetActive(false);
            }
        }

        public void RequestPlayerKick()
        {
            // The kick is sent with an empty reason string.
            HostNetworkManager.Instance.KickPlayer(_data.ClientNetworkId, "");
        }
        
        public void RequestPlayerBan()
        {
            // The ban is issued only from the confirm callback, using the reason that the popup
            // passes to it.
            UINotificationManager.Instance.ShowBanPlayerModalPopup(title: $"Ban player '{_data.Username}'",
                message: $"Are you sure you want to ban '{_data.Username}' from joining your game sessions?",
                (reason) =>
                {
                    HostNetworkManager.Instance.BanPlayer(_data.ClientNetworkId, reason);
                },
                cancelAction: null // No specific callback needed for cancel
            );
        }
        
        #endregion
    }
}
