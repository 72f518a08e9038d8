/*
 * Runs the in-game text chat panel. It shows channel messages, system messages from the messenger
 * and connection status notices, and it sends typed text. Start subscribes to the voice manager,
 * input manager and messenger and begins deactivated, and OnDestroy unsubscribes. The start-chat
 * input activates the panel, and only then is the send input listened to; sending filters the text
 * for bad words, posts it and deactivates. Message rows are pooled up to 50, each sender gets a
 * color from a cycling palette, and Update hides the panel after 10 idle seconds while
 * deactivated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using FireworksMania.Input;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FireworksMania.UI.Chat
{
    public class ChatUIController : MonoBehaviour
    {
        [SerializeField]
        private ChatMessageUIController _chatMessagePrefab;

        [SerializeField]
        private GameObject _chatMessageParent;

        [SerializeField]
        private ScrollRect _chatScrollRect;

        [SerializeField]
        private TMPro.TMP_InputField _messageInputField;

        [SerializeField]
        private Doozy.Runtime.UIManager.Containers.UIView _chatView;

        [SerializeField]
        private Color[] _playerColors;

        /// <summary>
        /// The send input is subscribed only while Active; Activate and Deactivate change the
        /// subscription and this field together.
        /// </summary>
        private ChatStates _state = ChatStates.Deactivated;

        /// <summary>
        /// Rows with the oldest first; once the count reaches _maxChatHistorySize, the first row is
        /// recycled as the newest.
        /// </summary>
        private List<ChatMessageUIController> _messageObjPool = new();

        private int _maxChatHistorySize = 50;

        private float _maxInactivityTimeBeforeFadeOut = 10f;

        /// <summary>
        /// Keyed by sender id for channel messages. Entries are never removed, so each new id takes
        /// the next palette color.
        /// </summary>
        private Dictionary<string, Color> _playerColorDictionary = new();

        private readonly Color _belleliaChatColor = Color.yellow;

        private int _currentPlayerColorIndex;

        /// <summary>
        /// Seconds since the last message, activation or deactivation; Update compares it with
        /// _maxInactivityTimeBeforeFadeOut.
        /// </summary>
        private float _timeSinceLastChatActivity;

        private const string _belleliaChatSernderName = "[SYSTEM]";

        public event Action OnActivate;

        public event Action OnDeactivate;

        private enum ChatStates
        {
            Active,
            Deactivated
        }

        #region Unity Events

        private void Start()
        {
            Preconditions.CheckNotNull(_chatView, this);
            Preconditions.CheckNotNull(_playerColors, this);
            // Checked here because GetNextPlayerColor indexes the palette without an empty check
            // of its own.
            Preconditions.CheckState(!(_playerColors.Length == 0), "PlayerColors cannot be empty or not set");

            BelleliaVoiceManager.Instance.OnChannelMessageReceived += OnChannelMessageReceived;
            BelleliaVoiceManager.Instance.OnIsReadyToChatChanged += OnIsReadyToChatChanged;
            BelleliaVoiceManager.Instance.OnConnectionFailedToRecover += BelleliaVoiceManagerOnConnectionFailedToRecover;
            BelleliaVoiceManager.Instance.OnConnectionRecovered += BelleliaVoiceManagerOnConnectionRecovered;
            BelleliaVoiceManager.Instance.OnConnectionRecovering += BelleliaVoiceManagerOnConnectionRecovering;

            InputManager.Instance.OnStartChatTriggered += OnStartChatTriggered;
            InputManager.Instance.OnCancelChatTriggered += Deactivate;

            Messenger.AddListener<MessengerEventSharedGameHostConfigChanged>(ChatUIController_SharedGameHostConfigUpdated);
            Messenger.AddListener<MessengerEventWriteSystemMessageToChatWindow>(ChatUIController_WriteToChatWindow);

            // Starts deactivated so the send handler is off and the fade timer runs. Removing a
            // handler that was never added is a no-op in C#.
            Deactivate();
        }

        private async void OnDestroy()
        {
            if (BelleliaVoiceManager.Instance.OrNull() != null)
            {
                BelleliaVoiceManager.Instance.OnChannelMessageReceived -= OnChannelMessageReceived;
                BelleliaVoiceManager.Instance.OnIsReadyToChatChanged -= OnIsReadyToChatChanged;
                BelleliaVoiceManager.Instance.OnConnectionFailedToRecover -= BelleliaVoiceManagerOnConnectionFailedToRecover;
                BelleliaVoiceManager.Instance.OnConnectionRecovered -= BelleliaVoiceManagerOnConnectionRecovered;
                BelleliaVoiceManager.Instance.OnConnectionRecovering -= BelleliaVoiceManagerOnConnectionRecovering;
            }

            if (InputManager.Instance.OrNull() != null)
            {
                InputManager.Instance.OnStartChatTriggered -= OnStartChatTriggered;
                InputManager.Instance.OnCancelChatTriggered -= Deactivate;
                // Removed here as well because the object can be destroyed while chat is active
                // and the handler is still attached.
                InputManager.Instance.OnSendChatMessageTriggered -= OnSendChatMessageTriggered;
            }

            Messenger.RemoveListener<MessengerEventSharedGameHostConfigChanged>(ChatUIController_SharedGameHostConfigUpdated);
            Messenger.RemoveListener<MessengerEventWriteSystemMessageToChatWindow>(ChatUIController_WriteToChatWindow);
        }

        private void Update()
        {
            _timeSinceLastChatActivity += Time.deltaTime;
            // Fading happens only while deactivated; an active chat stays visible however long it
            // is idle.
            if (_timeSinceLastChatActivity >= _maxInactivityTimeBeforeFadeOut && _state == ChatStates.Deactivated)
            {
                // Hide is called only while the view is visible or showing, not again on every
                // idle frame.
                if (_chatView.isVisible || _chatView.isShowing)
                {
                    _chatView.Hide();
                }
            }
        }

        #endregion

        #region Unity Event Callbacks

        private async void OnStartChatTriggered()
        {
            if (_state == ChatStates.Deactivated)
            {
                Activate();
            }
        }

        private void OnSendChatMessageTriggered()
        {
            if (_state == ChatStates.Deactivated)
            {
                return;
            }

            // With an empty field nothing is sent, but the chat still deactivates below, so
            // pressing send on an empty field just closes it.
            if (!string.IsNullOrEmpty(_messageInputField.text))
            {
                SendChatMessage(BadWordManager.Instance.ParseForBadWords(_messageInputField.text));
                _messageInputField.text = string.Empty;
            }

            // Clearing the selection takes keyboard focus off the input field before it is
            // deactivated.
            EventSystem.current.SetSelectedGameObject(null);
            Deactivate();
        }

        private async void ChatUIController_SharedGameHostConfigUpdated(MessengerEventSharedGameHostConfigChanged arg)
        {
            // Joins only when not yet ready to chat and a network join code exists; the join code
            // is what is passed to the join call.
            if (!BelleliaVoiceManager.Instance.IsReadyToChat && !string.IsNullOrEmpty(SharedNetworkManager.Instance.JoinCode))
            {
                WriteToChatWindow(DateTime.Now, _belleliaChatSernderName, "Connecting to Bellelia...", _belleliaChatColor);
                await BelleliaVoiceManager.Instance.JoinGeneralChannel(SharedNetworkManager.Instance.JoinCode);
            }
        }


        private void ChatUIController_WriteToChatWindow(MessengerEventWriteSystemMessageToChatWindow arg)
        {
            // System messages keep the yellow sender color, use their own message color and allow
            // rich text, which player messages do not.
            WriteToChatWindow(DateTime.Now, _belleliaChatSernderName, arg.Message, _belleliaChatColor, arg.Color, true);
        }

        private void OnChannelMessageReceived(BelleliaChannelMessage message)
        {
            var color = GetSenderColor(message.SenderId);

            // The color is looked up by sender id, so a sender whose name changes keeps the same
            // color.
            WriteToChatWindow(message.ReceivedTime, message.SenderName, message.Message, color);
        }

        private async void SendChatMessage(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                // Empty strings are not sent.
                await BelleliaVoiceManager.Instance.SendMessageToGeneralChannel(message);
            }
        }

        #endregion

        #region Private Methods 

        private void WriteToChatWindow(DateTime time, string senderName, string message, Color? color = default, Color? messageColor = default, bool supportRichText = false)
        {
            // When no color is given, a palette color keyed by the sender name is used.
            var senderColor = color ?? GetSenderColor(senderName);

            var chatMessageObj = GetChatMessageObjectFromPool();
            chatMessageObj.Setup(senderColor, time, senderName, message, messageColor, supportRichText);
            // Any message resets the fade timer and shows the panel, even while chat is
            // deactivated.
            _timeSinceLastChatActivity = 0f;
            _chatView.Show();
            // Scrolling waits for the end of the frame so the layout includes the new row before
            // jumping to the bottom.
            StartCoroutine(SendScrollRectToBottom());
        }

        private Color GetSenderColor(string senderName)
        {
            if (_playerColorDictionary.TryGetValue(senderName, out var color))
            {
                return color;
            }
            else
            {
                var newColor = GetNextPlayerColor();
                _playerColorDictionary.Add(senderName, newColor);
                return newColor;
            }
        }

        private ChatMessageUIController GetChatMessageObjectFromPool()
        {
            ChatMessageUIController chatMessageObj = null;
            // With 50 rows already in the pool, the 51st message reuses the first, oldest row.
            if (_messageObjPool.Count >= _maxChatHistorySize)
            {
                chatMessageObj = _messageObjPool.First();
                // Detaching and reattaching makes the reused row the last child, so it appears at
                // the bottom.
                chatMessageObj.transform.SetParent(null);
                _messageObjPool.Remove(chatMessageObj);
            }
            else
            {
                chatMessageObj = Instantiate(_chatMessagePrefab, _chatMessageParent.transform);
            }

            _messageObjPool.Add(chatMessageObj);
            chatMessageObj.transform.SetParent(_chatMessageParent.transform);
            return chatMessageObj;
        }

        private void OnIsReadyToChatChanged(bool isReadyToChat)
        {
            if (isReadyToChat)
            {
                WriteToChatWindow(DateTime.Now, _belleliaChatSernderName, "Ready to chat and talk!", _belleliaChatColor);
            }
        }

        private void BelleliaVoiceManagerOnConnectionRecovering()
        {
            WriteToChatWindow(DateTime.Now, _belleliaChatSernderName, $"Bellelia connection lost -  trying to reconnect...", Color.red);
        }

        private void BelleliaVoiceManagerOnConnectionRecovered()
        {
            WriteToChatWindow(DateTime.Now, _belleliaChatSernderName, $"Bellelia connection recovered :)", _belleliaChatColor);
        }

        private void BelleliaVoiceManagerOnConnectionFailedToRecover()
        {
            WriteToChatWindow(DateTime.Now, _belleliaChatSernderName, $"Bellelia connection lost -  failed to reconnect. You can try and start a manual reconnect by send chat message '/reconnect'", Color.red);
        }

        private IEnumerator SendScrollRectToBottom()
        {
            yield return new WaitForEndOfFrame();
            // A normalized position of (0,0) is the bottom of the scroll content, where the newest
            // message is.
            _chatScrollRect.normalizedPosition = new Vector2(0, 0);
            yield return null;
        }

        private Color GetNextPlayerColor()
        {
            // Wraps before reading: with 4 colors, the fifth new sender gets index 0 again.
            if (_currentPlayerColorIndex >= _playerColors.Length)
            {
                _currentPlayerColorIndex = 0;
            }
            return _playerColors[_currentPlayerColorIndex++];
        }

        private void Activate()
        {
            // Send is listened to only while active; Deactivate removes the handler again.
            InputManager.Instance.OnSendChatMessageTriggered += OnSendChatMessageTriggered;
            _timeSinceLastChatActivity = 0f;
            _chatView.Show();
            // Selecting and activating the field puts the caret in it so the player can type
            // straight away.
            _messageInputField.Select();
            _messageInputField.ActivateInputField();

            _state = ChatStates.Active;
            OnActivate?.Invoke();
        }

        private void Deactivate()
        {
            // Removal is a no-op if the handler was not added, so Deactivate can be called
            // repeatedly, as it is from Start and from the cancel input.
            InputManager.Instance.OnSendChatMessageTriggered -= OnSendChatMessageTriggered;
            _timeSinceLastChatActivity = 0f;
            // Passing true also clears any text selection in the field.
            _messageInputField.DeactivateInputField(true);
            _state = ChatStates.Deactivated;
            OnDeactivate?.Invoke();
        }

        /// <summary>
        /// Public way for other code to close the chat; it only calls Deactivate.
        /// </summary>
        public void ChatLostFocus()
        {
            Deactivate();
        }

        #endregion
    }
}
