/*
 * Wraps the Bellelia service for one session's general channel. JoinGeneralChannel logs in when
 * needed, joins the channel with text and audio, mutes the mic and then marks chat as ready.
 * Service events are subscribed in Awake and removed in OnDestroy, and each one is raised again as
 * this class's own event. The participant events also keep a local list, which GetParticipant uses
 * to map a network client id to its channel participant. A connection that fails to recover clears
 * the ready state, which lets JoinGeneralChannel run again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Bellelia;
using UnityEngine;

namespace FireworksMania.Common
{
    /// <summary>
    /// Text and voice chat of a game session through the Bellelia service. Created on first use in
    /// the game scene and gone with it, so each session joins its own general channel, named after
    /// the lobby join code. The mic starts muted (push to talk).
    /// </summary>
    public class BelleliaVoiceManager : MonoBehaviour
    {
        /// <summary>
        /// The single live instance, set by Awake (or the Instance getter) and cleared in OnDestroy
        /// only by that same instance.
        /// </summary>
        private static BelleliaVoiceManager _instance;
        /// <summary>
        /// Static so it outlives the instance; it is set in OnApplicationQuit and nothing in this
        /// class clears it.
        /// </summary>
        private static bool _isQuitting;

        /// <summary>
        /// Participants currently reported in the channel, changed only by the service's added and
        /// removed events.
        /// </summary>
        private readonly List<BelleliaParticipant> _participants = new List<BelleliaParticipant>();
        /// <summary>
        /// The joined channel's name, which is the join code. It is null when no join has
        /// succeeded, and OnDestroy reads it to know whether to leave.
        /// </summary>
        private string _generalChannelName;
        private bool _isReadyToChat;
        /// <summary>
        /// True only while a join is being awaited, so overlapping calls to JoinGeneralChannel
        /// return early instead of logging in or joining twice.
        /// </summary>
        private bool _isJoining;
        /// <summary>
        /// Starts true so the first MuteMic after a join matches it and raises no
        /// OnIsMicMutedChanged.
        /// </summary>
        private bool _isMicMuted = true;

        public event Action<BelleliaChannelMessage> OnChannelMessageReceived;
        public event Action<bool> OnIsReadyToChatChanged;
        public event Action OnConnectionRecovering;
        public event Action OnConnectionRecovered;
        public event Action OnConnectionFailedToRecover;
        public event Action OnIsMicMutedChanged;
        public event Action<BelleliaParticipant> OnParticipantJoinedChannel;
        public event Action<BelleliaParticipant> OnParticipantLeftChannel;

        /// <summary>
        /// Null once the application is quitting, so teardown code does not create a new one.
        /// </summary>
        public static BelleliaVoiceManager Instance
        {
            get
            {
                // A component already in the scene is reused before a new GameObject is made. Once
                // quitting, the getter returns null instead.
                if (_instance == null && !_isQuitting)
                {
                    _instance = FindObjectOfType<BelleliaVoiceManager>();
                    if (_instance == null)
                    {
                        // AddComponent on an active new object runs Awake at once, which also
                        // assigns _instance to this component.
                        _instance = new GameObject(nameof(BelleliaVoiceManager)).AddComponent<BelleliaVoiceManager>();
                    }
                }

                return _instance;
            }
        }

        public bool IsReadyToChat => _isReadyToChat;

        public bool IsMicMuted => _isMicMuted;

        private void Awake()
        {
            // A second manager destroys itself before subscribing, so service events are never
            // handled twice.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;

            // Subscribed on the service singleton; each handler must be removed in OnDestroy, or
            // the service would keep calling a destroyed object.
            BelleliaService.Instance.ChannelMessageReceived += BelleliaService_ChannelMessageReceived;
            BelleliaService.Instance.ParticipantAddedToChannel += BelleliaService_ParticipantAddedToChannel;
            BelleliaService.Instance.ParticipantRemovedFromChannel += BelleliaService_ParticipantRemovedFromChannel;
            BelleliaService.Instance.ConnectionRecovering += BelleliaService_ConnectionRecovering;
            BelleliaService.Instance.ConnectionRecovered += BelleliaService_ConnectionRecovered;
            BelleliaService.Instance.ConnectionFailedToRecover += BelleliaService_ConnectionFailedToRecover;
        }

        private void OnApplicationQuit()
        {
            // Unity calls this before objects are destroyed at shutdown, so the Instance getter
            // already returns null during teardown.
            _isQuitting = true;
        }

        private void OnDestroy()
        {
            // A duplicate destroyed in Awake never subscribed, so it must neither unsubscribe nor
            // clear the live instance.
            if (_instance != this)
            {
                return;
            }

            _instance = null;

            BelleliaService.Instance.ChannelMessageReceived -= BelleliaService_ChannelMessageReceived;
            BelleliaService.Instance.ParticipantAddedToChannel -= BelleliaService_ParticipantAddedToChannel;
            BelleliaService.Instance.ParticipantRemovedFromChannel -= BelleliaService_ParticipantRemovedFromChannel;
            BelleliaService.Instance.ConnectionRecovering -= BelleliaService_ConnectionRecovering;
            BelleliaService.Instance.ConnectionRecovered -= BelleliaService_ConnectionRecovered;
            BelleliaService.Instance.ConnectionFailedToRecover -= BelleliaService_ConnectionFailedToRecover;

            if (_generalChannelName != null)
            {
                // Fire and forget; LeaveChannelAsync catches and logs its own exceptions, so the
                // discarded task does not carry an unobserved fault.
                _ = LeaveChannelAsync(_generalChannelName);
            }
        }

        public async Task JoinGeneralChannel(string joinCode)
        {
            // Returns at once when already joined or while a join is awaiting.
            if (_isReadyToChat || _isJoining)
            {
                return;
            }

            _isJoining = true;
            try
            {
                if (!BelleliaService.Instance.IsLoggedIn)
                {
                    // Without an AuthManager the login passes a null display name.
                    var displayName = AuthManager.Instance != null ? AuthManager.Instance.GetPlayerUsername() : null;
                    await BelleliaService.Instance.LoginAsync(new LoginOptions { DisplayName = displayName });
                }

                // Set before the join so a successful join has its name stored; the catch block
                // resets it to null if any step throws.
                _generalChannelName = joinCode;
                await BelleliaService.Instance.JoinGroupChannelAsync(joinCode, ChatCapability.TextAndAudio);
                // Muted after each join so the device matches the push to talk state stored in
                // _isMicMuted.
                MuteMic();
                SetIsReadyToChat(true);
            }
            catch (Exception ex)
            {
                _generalChannelName = null;
                Debug.LogException(ex, this);
            }
            finally
            {
                // Cleared on success and on failure alike, so a failed join can be retried.
                _isJoining = false;
            }
        }

        public async Task SendMessageToGeneralChannel(string message)
        {
            // Also false after a connection failed to recover, until a new join succeeds.
            if (!_isReadyToChat)
            {
                Debug.LogWarning("Unable to send chat message, not connected to the chat channel", this);
                return;
            }

            await BelleliaService.Instance.SendChannelTextMessageAsync(_generalChannelName, message);
        }

        public void MuteMic()
        {
            // The service is always called, but SetIsMicMuted raises the event only when the
            // stored state changes.
            BelleliaService.Instance.MuteInputDevice();
            SetIsMicMuted(true);
        }

        public void UnmuteMic()
        {
            BelleliaService.Instance.UnmuteInputDevice();
            SetIsMicMuted(false);
        }

        /// <summary>
        /// The channel participant of a connected player: the one whose player id is the player's
        /// Unity player id. Null when that player is not in the channel.
        /// </summary>
        public BelleliaParticipant GetParticipant(ulong clientNetworkId)
        {
            // Null when there is no network manager or the client id has no player data.
            if (SharedNetworkManager.Instance == null || !SharedNetworkManager.Instance.TryFindPlayerData(clientNetworkId, out var playerData))
            {
                return null;
            }

            var unityPlayerId = playerData.UnityPlayerId.ToString();
            // Unity player ids are compared as strings; the first matching participant in join
            // order is returned.
            return _participants.FirstOrDefault(x => x.PlayerId == unityPlayerId);
        }

        private async Task LeaveChannelAsync(string channelName)
        {
            try
            {
                await BelleliaService.Instance.LeaveChannelAsync(channelName);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private void SetIsReadyToChat(bool isReadyToChat)
        {
            // Raises the event only on a real change, so repeated calls with the same value are
            // silent.
            if (_isReadyToChat != isReadyToChat)
            {
                _isReadyToChat = isReadyToChat;
                OnIsReadyToChatChanged?.Invoke(isReadyToChat);
            }
        }

        private void SetIsMicMuted(bool isMicMuted)
        {
            if (_isMicMuted != isMicMuted)
            {
                _isMicMuted = isMicMuted;
                OnIsMicMutedChanged?.Invoke();
            }
        }

        private void BelleliaService_ChannelMessageReceived(BelleliaMessage message)
        {
            // Converts the service message into the type the chat window takes.
            OnChannelMessageReceived?.Invoke(new BelleliaChannelMessage(message.SenderPlayerId, message.SenderDisplayName, message.MessageText, message.ReceivedTime));
        }

        private void BelleliaService_ParticipantAddedToChannel(BelleliaParticipant participant)
        {
            _participants.Add(participant);
            OnParticipantJoinedChannel?.Invoke(participant);
        }

        private void BelleliaService_ParticipantRemovedFromChannel(BelleliaParticipant participant)
        {
            _participants.Remove(participant);
            OnParticipantLeftChannel?.Invoke(participant);
        }

        private void BelleliaService_ConnectionRecovering()
        {
            OnConnectionRecovering?.Invoke();
        }

        private void BelleliaService_ConnectionRecovered()
        {
            OnConnectionRecovered?.Invoke();
        }

        private void BelleliaService_ConnectionFailedToRecover()
        {
            // Not ready first, so listeners of OnConnectionFailedToRecover already see
            // IsReadyToChat false, and sends are refused until a new join.
            SetIsReadyToChat(false);
            OnConnectionFailedToRecover?.Invoke();
        }
    }
}
