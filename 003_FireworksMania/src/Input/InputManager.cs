/*
 * Builds one input action map in code, binds keyboard, mouse and gamepad controls, and tags each
 * action with the contexts in which it may be active. Awake creates the actions, applies any saved
 * rebinds and then applies the starting GamePlay context. SetContext switches the enabled set and
 * the cursor mode before it notifies listeners. Each frame, Update turns presses and releases of
 * the enabled actions into events. The properties read the held or per-frame state directly when
 * the caller asks for it. Look and scroll values are scaled or clamped on the way out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FireworksMania.Common;
using UnityEngine;
using UnityEngine.InputSystem;

namespace FireworksMania.Input
{
    /// <summary>
    /// Single instance, loaded by the Bootstrapper. Turns the input actions of the current context
    /// into the per-frame values and the events that the game reads: only the actions of the
    /// current context are enabled, so e.g. typing in the chat moves nothing. In GamePlay the
    /// cursor is locked for mouse look; in every other context it is free for the UI.
    /// </summary>
    public class InputManager : MonoBehaviour
    {
        /// <summary>
        /// Mouse delta is already a per-frame distance, so it is only scaled: a delta of (30, 0)
        /// pixels gives (3, 0) degrees.
        /// </summary>
        private const float MouseLookDegreesPerPixel = 0.1f;
        /// <summary>
        /// A stick reports a deflection rather than a distance, so it is turned into a rate and
        /// multiplied by the frame time: full right at 0.02 s per frame gives 180 × 0.02 = 3.6
        /// degrees.
        /// </summary>
        private const float GamepadLookDegreesPerSecond = 180f;

        private static readonly InputContext[] GamePlayOnly = { InputContext.GamePlay };
        /// <summary>
        /// Built from the enum, so a context added to InputContext is included here without further
        /// changes.
        /// </summary>
        private static readonly InputContext[] AllContexts = (InputContext[])Enum.GetValues(typeof(InputContext));
        /// <summary>
        /// Leaves out the three TextInput contexts, so keys bound here do nothing while any text
        /// field has focus.
        /// </summary>
        private static readonly InputContext[] NotTyping = { InputContext.GamePlay, InputContext.GameMenu, InputContext.GameInventory, InputContext.GameToolMenu };
        /// <summary>
        /// Every context except chat, so the console key still works in TextInput and
        /// TextInputGeneral.
        /// </summary>
        private static readonly InputContext[] NotChatting = AllContexts.Where(x => x != InputContext.TextInputChat).ToArray();

        private static InputManager _instance;

        /// <summary>
        /// Holds every action. The actions are enabled and disabled one by one by ApplyContext,
        /// never as a whole map.
        /// </summary>
        private readonly InputActionMap _actionMap = new InputActionMap("Player");
        /// <summary>
        /// Filled only by AddAction and read by ApplyContext. The arrays are stored as given, and
        /// the static ones are shared by many actions.
        /// </summary>
        private readonly Dictionary<InputAction, InputContext[]> _actionContexts = new Dictionary<InputAction, InputContext[]>();

        private InputAction _move;
        private InputAction _lookMouse;
        private InputAction _lookGamepad;
        private InputAction _jump;
        private InputAction _crouch;
        private InputAction _run;
        private InputAction _primaryAction;
        private InputAction _secondaryAction;
        private InputAction _interactAction;
        private InputAction _modifier;
        private InputAction _radialNavigate;
        private InputAction[] _slotItems;
        private InputAction _flashlight;
        private InputAction _perspective;
        private InputAction _map;
        private InputAction _teleport;
        private InputAction _zoom;
        private InputAction _toolMenu;
        private InputAction _inventory;
        private InputAction _gameMenu;
        private InputAction _hideUI;
        private InputAction _startChat;
        private InputAction _sendChatMessage;
        private InputAction _cancelChat;
        private InputAction _console;
        private InputAction _performanceStatsActivate;
        private InputAction _performanceStatsMode;
        private InputAction _pushToTalk;

        public static InputManager Instance => _instance;

        /// <summary>
        /// Awake applies this starting value, so gameplay actions and the locked cursor are active
        /// from the first frame.
        /// </summary>
        public InputContext CurrentContext { get; private set; } = InputContext.GamePlay;

        public event Action<InputContext> OnInputContextChanged;

        public event Action OnPerspectiveButtonTriggered;
        public event Action OnMapButtonTriggered;
        public event Action OnTeleportButtonTriggered;
        public event Action OnCommunicationPushToTalkTriggered;
        public event Action OnCommunicationPushToTalkCancelled;
        public event Action OnStartChatTriggered;
        public event Action OnCancelChatTriggered;
        public event Action OnSendChatMessageTriggered;
        public event Action OnConsoleToggled;
        public event Action OnTogglePerformanceStatsMode;
        public event Action OnTogglePerformanceStatsActivate;
        public event Action OnGameMenuButtonTriggered;
        public event Action OnInventoryButtonTriggered;

        /// <summary>True when the tool menu button is pressed, false when it is released.</summary>
        public event Action<bool> OnToolMenuButtonTriggered;

        /// <summary>True when the zoom button is pressed, false when it is released.</summary>
        public event Action<bool> OnZoomActionTriggered;

        /// <summary>The slot number, 1 to 5.</summary>
        public event Action<int> OnSlotItemButtonTriggered;

        public InputEvent OnFlashlightToggled { get; set; } = new InputEvent();
        public InputEvent OnHideUITriggered { get; set; } = new InputEvent();

        /// <summary>
        /// IsPressed stays true while the control is held. WasPressedThisFrame is true only in the
        /// frame the press began.
        /// </summary>
        public bool PrimaryActionPressed => _primaryAction.IsPressed();
        public bool PrimaryActionTriggered => _primaryAction.WasPressedThisFrame();
        public bool SecondaryActionPressed => _secondaryAction.IsPressed();
        public bool SecondaryActionTriggered => _secondaryAction.WasPressedThisFrame();
        public bool SecondaryActionCanceled => _secondaryAction.WasReleasedThisFrame();
        public bool InteractActionTriggered => _interactAction.WasPressedThisFrame();
        public bool InteractActionCanceled => _interactAction.WasReleasedThisFrame();

        public bool Jump => _jump.WasPressedThisFrame();
        public bool IsCrouching => _crouch.IsPressed();
        public bool IsRunning => _run.IsPressed();

        /// <summary>Scroll or page input: positive, negative or 0, at most 1 either way.</summary>
        public float Modifier => Mathf.Clamp(_modifier.ReadValue<float>(), -1f, 1f);

        /// <summary>Degrees to turn this frame, scaled by the mouse sensitivity setting.</summary>
        public Vector2 LookDelta =>
            (_lookMouse.ReadValue<Vector2>() * MouseLookDegreesPerPixel + _lookGamepad.ReadValue<Vector2>() * (GamepadLookDegreesPerSecond * Time.deltaTime))
            * (SettingsManager.Instance != null ? SettingsManager.Instance.MouseSensitivity : 1f);

        /// <summary>-1 when the invert mouse Y setting is on, else 1.</summary>
        public float MouseInvertYModifier => SettingsManager.Instance != null && SettingsManager.Instance.MouseInvertY ? -1f : 1f;

        /// <summary>
        /// Keyboard and left stick feed the same value. The 2DVector composite normalizes diagonals
        /// by default, so W+D reads about (0.71, 0.71).
        /// </summary>
        public Vector2 Movement => _move.ReadValue<Vector2>();
        /// <summary>
        /// Read only while the tool menu context has it enabled.
        /// </summary>
        public Vector2 RadialNavigate => _radialNavigate.ReadValue<Vector2>();

        /// <summary>The raw look input, for rotating a held object.</summary>
        public Vector2 RotateAxisDelta => _lookMouse.ReadValue<Vector2>() + _lookGamepad.ReadValue<Vector2>();

        /// <summary>
        /// A second instance removes its whole GameObject and returns before creating any actions.
        /// The first instance stays registered.
        /// </summary>
        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;

            // The actions must exist before the saved overrides are applied, because the overrides
            // are matched against their bindings.
            CreateActions();

            // An empty rebind string means the defaults are kept.
            if (SettingsManager.Instance != null && !string.IsNullOrEmpty(SettingsManager.Instance.InputRebinds))
            {
                _actionMap.LoadBindingOverridesFromJson(SettingsManager.Instance.InputRebinds);
            }

            // New actions start disabled, so nothing would respond until this first call enables
            // the GamePlay set.
            ApplyContext();
        }

        private void OnDestroy()
        {
            // Only the registered instance owns the live map. A duplicate that was destroyed in
            // Awake leaves it alone.
            if (_instance == this)
            {
                _actionMap.Disable();
                _instance = null;
            }
        }

        public void SetContext(InputContext context)
        {
            // Setting the same context again neither re-applies it nor raises the event.
            if (CurrentContext == context)
            {
                return;
            }

            CurrentContext = context;
            // Applied before the event is raised, so listeners already see the new enabled actions
            // and cursor state.
            ApplyContext();
            OnInputContextChanged?.Invoke(context);
        }

        /// <summary>
        /// Drops the user's custom bindings, back to the default ones.
        /// </summary>
        public void ResetBindingOverrides()
        {
            _actionMap.RemoveAllBindingOverrides();

            if (SettingsManager.Instance != null)
            {
                // Clearing the stored string keeps the next Awake from loading the old overrides
                // again.
                SettingsManager.Instance.InputRebinds = string.Empty;
            }
        }

        private void Update()
        {
            // Handlers may change the context; an action enabled by that sees no press in this frame.
            RaiseOnPress(_perspective, OnPerspectiveButtonTriggered);
            RaiseOnPress(_map, OnMapButtonTriggered);
            RaiseOnPress(_teleport, OnTeleportButtonTriggered);
            RaiseOnPress(_pushToTalk, OnCommunicationPushToTalkTriggered);
            RaiseOnRelease(_pushToTalk, OnCommunicationPushToTalkCancelled);
            RaiseOnPress(_sendChatMessage, OnSendChatMessageTriggered);
            RaiseOnPress(_cancelChat, OnCancelChatTriggered);
            RaiseOnPress(_startChat, OnStartChatTriggered);
            RaiseOnPress(_console, OnConsoleToggled);
            RaiseOnPress(_performanceStatsMode, OnTogglePerformanceStatsMode);
            RaiseOnPress(_performanceStatsActivate, OnTogglePerformanceStatsActivate);
            RaiseOnPress(_gameMenu, OnGameMenuButtonTriggered);
            RaiseOnPress(_inventory, OnInventoryButtonTriggered);

            // When a quick tap has both press and release in one frame, only true is raised.
            if (_toolMenu.WasPressedThisFrame())
            {
                OnToolMenuButtonTriggered?.Invoke(true);
            }
            else if (_toolMenu.WasReleasedThisFrame())
            {
                OnToolMenuButtonTriggered?.Invoke(false);
            }

            if (_zoom.WasPressedThisFrame())
            {
                OnZoomActionTriggered?.Invoke(true);
            }
            else if (_zoom.WasReleasedThisFrame())
            {
                OnZoomActionTriggered?.Invoke(false);
            }

            // Index 0 to 4 maps to slots 1 to 5. Several slot keys pressed in the same frame each
            // raise the event, lowest slot first.
            for (var i = 0; i < _slotItems.Length; i++)
            {
                if (_slotItems[i].WasPressedThisFrame())
                {
                    OnSlotItemButtonTriggered?.Invoke(i + 1);
                }
            }

            if (_flashlight.WasPressedThisFrame())
            {
                // Invoked without a check because InputEvent itself handles the case of no
                // listeners.
                OnFlashlightToggled.Invoke();
            }

            if (_hideUI.WasPressedThisFrame())
            {
                OnHideUITriggered.Invoke();
            }
        }

        /// <summary>
        /// The event's current delegate is passed by value, so null here means no subscribers.
        /// </summary>
        private static void RaiseOnPress(InputAction action, Action handler)
        {
            if (action.WasPressedThisFrame())
            {
                handler?.Invoke();
            }
        }

        private static void RaiseOnRelease(InputAction action, Action handler)
        {
            if (action.WasReleasedThisFrame())
            {
                handler?.Invoke();
            }
        }

        private void ApplyContext()
        {
            // An action listed for several contexts stays enabled when switching among them. For
            // example, ToolMenu stays on from GamePlay to GameToolMenu, so its release is still
            // seen.
            foreach (var actionContexts in _actionContexts)
            {
                if (actionContexts.Value.Contains(CurrentContext))
                {
                    actionContexts.Key.Enable();
                }
                else
                {
                    actionContexts.Key.Disable();
                }
            }

            var isGamePlay = CurrentContext == InputContext.GamePlay;
            // Locked and hidden only in GamePlay for mouse look. In every other context the cursor
            // is free and visible for the UI.
            Cursor.lockState = isGamePlay ? CursorLockMode.Locked : CursorLockMode.None;
            Cursor.visible = !isGamePlay;
        }

        private void CreateActions()
        {
            _move = AddAction("Move", InputActionType.Value, GamePlayOnly, "<Gamepad>/leftStick");
            // W, A, S and D are added as a composite alongside the stick binding, so either one
            // drives the action.
            _move.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/w")
                .With("Down", "<Keyboard>/s")
                .With("Left", "<Keyboard>/a")
                .With("Right", "<Keyboard>/d");
            _lookMouse = AddAction("LookMouse", InputActionType.Value, GamePlayOnly, "<Mouse>/delta");
            _lookGamepad = AddAction("LookGamepad", InputActionType.Value, GamePlayOnly, "<Gamepad>/rightStick");
            _jump = AddAction("Jump", InputActionType.Button, GamePlayOnly, "<Keyboard>/space", "<Gamepad>/buttonSouth");
            _crouch = AddAction("Crouch", InputActionType.Button, GamePlayOnly, "<Keyboard>/leftCtrl", "<Gamepad>/buttonEast");
            _run = AddAction("Run", InputActionType.Button, GamePlayOnly, "<Keyboard>/leftShift", "<Gamepad>/leftStickPress");
            _primaryAction = AddAction("PrimaryAction", InputActionType.Button, GamePlayOnly, "<Mouse>/leftButton", "<Gamepad>/rightTrigger");
            _secondaryAction = AddAction("SecondaryAction", InputActionType.Button, GamePlayOnly, "<Mouse>/rightButton", "<Gamepad>/leftTrigger");
            _interactAction = AddAction("Interact", InputActionType.Button, GamePlayOnly, "<Keyboard>/e", "<Gamepad>/buttonWest");
            // Mouse scroll and dpad both feed one axis. The Modifier property clamps the result,
            // so a scroll reading of 120 becomes 1.
            _modifier = AddAction("Modifier", InputActionType.Value, GamePlayOnly, "<Mouse>/scroll/y", "<Gamepad>/dpad/y");
            // Range(1, 5) yields slots 1 through 5, each bound to the matching number key.
            _slotItems = Enumerable.Range(1, 5)
                .Select(slot => AddAction($"SlotItem{slot}", InputActionType.Button, GamePlayOnly, $"<Keyboard>/{slot}"))
                .ToArray();
            _flashlight = AddAction("Flashlight", InputActionType.Button, GamePlayOnly, "<Keyboard>/f");
            _perspective = AddAction("Perspective", InputActionType.Button, GamePlayOnly, "<Keyboard>/f5", "<Gamepad>/rightStickPress");
            _map = AddAction("Map", InputActionType.Button, GamePlayOnly, "<Keyboard>/m");
            _teleport = AddAction("Teleport", InputActionType.Button, GamePlayOnly, "<Keyboard>/t");
            _zoom = AddAction("Zoom", InputActionType.Button, GamePlayOnly, "<Keyboard>/z", "<Mouse>/middleButton");
            _hideUI = AddAction("HideUI", InputActionType.Button, GamePlayOnly, "<Keyboard>/f1");
            // Enter is also bound to SendChatMessage, and Escape to both GameMenu and CancelChat.
            // Their context sets do not overlap, so one press triggers only one of each pair.
            _startChat = AddAction("StartChat", InputActionType.Button, GamePlayOnly, "<Keyboard>/enter");

            // The tool menu opens on press in GamePlay and closes on release in its own context.
            _toolMenu = AddAction("ToolMenu", InputActionType.Button, new[] { InputContext.GamePlay, InputContext.GameToolMenu }, "<Keyboard>/q", "<Gamepad>/rightShoulder");
            // Shares the right stick with LookGamepad. The contexts are disjoint, so the stick
            // turns the view in GamePlay and steers the radial menu in the tool menu.
            _radialNavigate = AddAction("RadialNavigate", InputActionType.Value, new[] { InputContext.GameToolMenu }, "<Gamepad>/rightStick");
            // Enabled both in GamePlay and in its own context, so the same button opens and closes
            // the inventory. GameMenu below works the same way.
            _inventory = AddAction("Inventory", InputActionType.Button, new[] { InputContext.GamePlay, InputContext.GameInventory }, "<Keyboard>/tab", "<Gamepad>/select");
            _gameMenu = AddAction("GameMenu", InputActionType.Button, new[] { InputContext.GamePlay, InputContext.GameMenu }, "<Keyboard>/escape", "<Gamepad>/start");
            _sendChatMessage = AddAction("SendChatMessage", InputActionType.Button, new[] { InputContext.TextInputChat }, "<Keyboard>/enter");
            _cancelChat = AddAction("CancelChat", InputActionType.Button, new[] { InputContext.TextInputChat }, "<Keyboard>/escape");
            _console = AddAction("Console", InputActionType.Button, NotChatting, "<Keyboard>/backquote");
            _performanceStatsActivate = AddAction("PerformanceStatsActivate", InputActionType.Button, NotTyping, "<Keyboard>/f2");
            _performanceStatsMode = AddAction("PerformanceStatsMode", InputActionType.Button, NotTyping, "<Keyboard>/f3");

            // Raised in every context; its listeners decide whether typing should block it.
            _pushToTalk = AddAction("PushToTalk", InputActionType.Button, AllContexts, "<Keyboard>/v", "<Gamepad>/leftShoulder");
        }

        private InputAction AddAction(string actionName, InputActionType type, InputContext[] contexts, params string[] bindings)
        {
            // Every action, whatever its contexts, lives in the one shared map.
            var action = _actionMap.AddAction(actionName, type);
            foreach (var binding in bindings)
            {
                action.AddBinding(binding);
            }

            // Registers the action for ApplyContext. An action created without this call would
            // never be enabled.
            _actionContexts.Add(action, contexts);
            return action;
        }
    }
}
