/*
 * Coordinates the in-game HUD with the input system. It routes Doozy UI signals, InputManager
 * button events and chat activation into InputManager.SetContext calls, so the active context
 * follows whichever panel is open. The tool menu and inventory tooltips are shown only in
 * gameplay. It also toggles the HUD canvas, shows the throwing force view while force is above
 * zero, and exposes itself through a static Instance. Start wires every subscription and OnDestroy
 * removes them in matching groups.
 */
using System;
using Doozy.Runtime.Signals;
using Doozy.Runtime.UIManager.Containers;
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using FireworksMania.Input;
using FireworksMania.ScriptableObjects;
using QFSW.QC;
using UnityEngine;

namespace FireworksMania.UI.Play
{
    public class UIManager : MonoBehaviour
    {
        [Header("General")]
        [SerializeField]
        private Canvas _hudCanvas = default;
        [SerializeField]
        private UIView _throwingForceView = default;

        [Space]

        [Header("Tooltips")]
        public TooltipMetadata ToolMenuToggleToolTip;
        public TooltipMetadata InventoryToggleToolTip;

        [Space]

        [Header("Chat")]
        [SerializeField]
        private Chat.ChatUIController _chatUIController = default;

        /// <summary>
        /// Set only when Awake finds a chat controller and cleared in OnDestroy, so Instance is
        /// null outside the lifetime of a manager that has one.
        /// </summary>
        private static UIManager _instance = default;

        /// <summary>
        /// Each receiver is connected to one signal stream in Start and given its callback there;
        /// OnDestroy clears and disconnects all four.
        /// </summary>
        private SignalReceiver _setInputContextToGamePlaySignalReceiver = new SignalReceiver();
        private SignalReceiver _setInputContextToGameMenuSignalReceiver = new SignalReceiver();
        private SignalReceiver _hideInventorySignalReceiver = new SignalReceiver();
        private SignalReceiver _showInventorySignalReceiver = new SignalReceiver();

        private bool _isUIHidden = false;

        public event Action<bool> OnHideUIToggle;

        public bool IsUIHidden => _isUIHidden;
        public static UIManager Instance => _instance;

        private void Awake()
        {
            if (_chatUIController == null)
            {
                Debug.LogError("ChatUIController cannot be null", this);
                return;
            }

            _instance = this;
        }

        private void Start()
        {
            // The console starts deactivated when gameplay begins.
            QuantumConsole.Instance.Deactivate();

            Messenger.AddListener<MessengerEventPickedUpObjectThrowingForceChanged>(PlayerUIManager_PickUpToolThrowingForceChanged);

            SignalStream.GetStream(StreamId.UI.ReceiveInputContextGamePlay).ConnectReceiver(_setInputContextToGamePlaySignalReceiver);
            SignalStream.GetStream(StreamId.UI.ReceiveInputContextGameMenu).ConnectReceiver(_setInputContextToGameMenuSignalReceiver);
            SignalStream.GetStream(StreamId.UI.ShowInventory).ConnectReceiver(_showInventorySignalReceiver);
            SignalStream.GetStream(StreamId.UI.HideInventory).ConnectReceiver(_hideInventorySignalReceiver);

            _setInputContextToGamePlaySignalReceiver.SetOnSignalCallback(s =>
            {
                InputManager.Instance.SetContext(InputContext.GamePlay);
            });

            _setInputContextToGameMenuSignalReceiver.SetOnSignalCallback(s =>
            {
                InputManager.Instance.SetContext(InputContext.GameMenu);
            });

            // Hiding the inventory returns to gameplay and restores the tooltips. Showing it
            // switches to the inventory context and hides them.
            _hideInventorySignalReceiver.SetOnSignalCallback(s =>
            {
                InputManager.Instance.SetContext(InputContext.GamePlay);
                ToolMenuToggleToolTip.Show();
                InventoryToggleToolTip.Show();
            });

            _showInventorySignalReceiver.SetOnSignalCallback(s =>
            {
                InputManager.Instance.SetContext(InputContext.GameInventory);
                ToolMenuToggleToolTip.Hide();
                InventoryToggleToolTip.Hide();
            });

            InputManager.Instance.OnHideUITriggered += InputManager_OnHideUITriggered;
            InputManager.Instance.OnInventoryButtonTriggered += InputManager_OnInventoryButtonTriggered;
            InputManager.Instance.OnGameMenuButtonTriggered += InputManager_OnGameMenuButtonTriggered;
            InputManager.Instance.OnToolMenuButtonTriggered += InputManager_OnToolMenuButtonTriggered;

            _chatUIController.OnActivate += ChatUIController_OnActivate;
            _chatUIController.OnDeactivate += ChatUIController_OnDeactivate;

            // Tooltips start visible to match the gameplay context set on the next line.
            ToolMenuToggleToolTip.Show();
            InventoryToggleToolTip.Show();

            // Gameplay is the starting context, set last, after every handler is attached.
            InputManager.Instance.SetContext(InputContext.GamePlay);
        }

        private void InputManager_OnToolMenuButtonTriggered(bool pressed)
        {
            ToogleToolsMenu(pressed);
        }

        private void InputManager_OnGameMenuButtonTriggered()
        {
            Signal.Send(StreamId.UI.ToggleGameMenu);
        }

        /// <summary>
        /// The current context serves as the inventory's open state. A press while in GameInventory
        /// sends HideInventory, and any other context sends ShowInventory. The receivers above then
        /// set the matching context.
        /// </summary>
        private void InputManager_OnInventoryButtonTriggered()
        {
            if (InputManager.Instance.CurrentContext == InputContext.GameInventory)
            {
                Signal.Send(StreamId.UI.HideInventory);
            }
            else
            {
                Signal.Send(StreamId.UI.ShowInventory);
            }
        }

        private void InputManager_OnHideUITriggered()
        {
            // Without a HUD canvas the press is ignored and IsUIHidden stays false. Otherwise each
            // press flips the flag, enables the canvas only when shown, and tells listeners the
            // new hidden state.
            if (_hudCanvas != null)
            {
                _isUIHidden = !_isUIHidden;
                _hudCanvas.enabled = !_isUIHidden;
                OnHideUIToggle?.Invoke(_isUIHidden);
            }
        }

        private void ChatUIController_OnDeactivate()
        {
            // Closing the chat always returns to gameplay, whatever context was active before the
            // chat opened.
            InputManager.Instance.SetContext(InputContext.GamePlay);
        }

        private void ChatUIController_OnActivate()
        {
            InputManager.Instance.SetContext(InputContext.TextInputChat);
        }

        /// <summary>
        /// Undoes each subscription made in Start, clearing signal callbacks before disconnecting
        /// the receivers, then clears the static instance.
        /// </summary>
        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventPickedUpObjectThrowingForceChanged>(PlayerUIManager_PickUpToolThrowingForceChanged);

            _chatUIController.OnActivate -= ChatUIController_OnActivate;
            _chatUIController.OnDeactivate -= ChatUIController_OnDeactivate;

            InputManager.Instance.OnHideUITriggered -= InputManager_OnHideUITriggered;
            InputManager.Instance.OnInventoryButtonTriggered -= InputManager_OnInventoryButtonTriggered;
            InputManager.Instance.OnGameMenuButtonTriggered -= InputManager_OnGameMenuButtonTriggered;
            InputManager.Instance.OnToolMenuButtonTriggered -= InputManager_OnToolMenuButtonTriggered;

            _setInputContextToGamePlaySignalReceiver.ClearOnSignalCallback();
            _setInputContextToGameMenuSignalReceiver.ClearOnSignalCallback();
            _hideInventorySignalReceiver.ClearOnSignalCallback();
            _showInventorySignalReceiver.ClearOnSignalCallback();

            _setInputContextToGamePlaySignalReceiver.Disconnect();
            _setInputContextToGameMenuSignalReceiver.Disconnect();
            _hideInventorySignalReceiver.Disconnect();
            _showInventorySignalReceiver.Disconnect();

            _instance = null;
        }

        private void PlayerUIManager_PickUpToolThrowingForceChanged(MessengerEventPickedUpObjectThrowingForceChanged arg)
        {
            // Any force above zero shows the view; a force of zero or less hides it.
            if (arg.RelativeThrowingForce > 0)
            {
                _throwingForceView.Show();
            }
            else
            {
                _throwingForceView.Hide();
            }
        }

        /// <summary>
        /// The tool menu follows the button's held state. Pressing opens it and switches to the
        /// tool menu context. Releasing closes it and returns to gameplay.
        /// </summary>
        private void ToogleToolsMenu(bool pressed)
        {
            if (pressed)
            {
                ShowToolsMenu();
            }
            else
            {
                HideToolsMenu();
            }
        }

        private void ShowToolsMenu()
        {
            InputManager.Instance.SetContext(InputContext.GameToolMenu);
            Signal.Send(StreamId.UI.ShowToolsMenu);
            ToolMenuToggleToolTip.Hide();
            InventoryToggleToolTip.Hide();
        }

        private void HideToolsMenu()
        {
            InputManager.Instance.SetContext(InputContext.GamePlay);
            Signal.Send(StreamId.UI.HideToolsMenu);
            ToolMenuToggleToolTip.Show();
            InventoryToggleToolTip.Show();
        }
    }
}
