/*
 * Keeps one tool active for a player and syncs that choice across the network as an integer in a
 * network variable that only the owner can write. On the owner, slot key presses and the spawn
 * event become MessengerEventToolMenuItemSelected broadcasts, and the handler for those writes the
 * variable. The variable's change callback then runs SelectTool on every copy of this object,
 * owner and remote alike. SelectTool resets the special tools, disables every tool item, then
 * enables one item by its slot in _toolItems and records it in _currentSelectedTool. The spawn
 * tool, the flashlight and the physics tool's grab and drop events switch their tools directly
 * instead.
 */
using System;
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using FireworksMania.Input;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Interactions.Tools
{
    public class ToolsManager : NetworkBehaviour
    {
        /// <summary>
        /// Re-enabled on every selection, and disabled while the spawn tool is shown or the physics
        /// tool holds an object.
        /// </summary>
        [Header("Special Tools")]
        [SerializeField]
        private UseTool _useTool;

        /// <summary>
        /// Disabled for the physics and firing system tools and while spawning; every other
        /// selection enables it.
        /// </summary>
        [SerializeField]
        private PickUpTool _pickUpTool;

        /// <summary>
        /// Hidden by every selection and by DisableAllToolItems; only
        /// ToolsManager_SpawnToolActivated shows it.
        /// </summary>
        [SerializeField]
        private SpawnTool _spawnerTool;

        [SerializeField]
        private FlashlightTool _flashlightTool;

        /// <summary>
        /// Indexed by slot: SelectTool maps each selectable type to a fixed position from 0 to 5,
        /// and SelectToolItemByIndex ignores any position past the array's end.
        /// </summary>
        [Space]
        [SerializeField]
        private BaseTool[] _toolItems;

        /// <summary>
        /// Holds the selected type cast to int; every client reads it and only the owner writes it,
        /// so remote copies follow the owner's tool through OnValueChanged.
        /// </summary>
        private NetworkVariable<int> _currentSelectedToolTypeIndex = new NetworkVariable<int>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);

        /// <summary>
        /// Last item enabled by SelectToolItemByIndex, kept so that item can be disabled before the
        /// next one is enabled.
        /// </summary>
        private BaseTool _currentSelectedTool;

        private void Start()
        {
            DisableAllToolItems();
            // Choosing a concrete tool sets _currentSelectedTool, provided the array reaches index
            // 2, and on the owner announces it.
            SelectTool(MessengerEventToolMenuItemSelected.ToolMenuItemType.FuseConnectionTool);
            // The type stored in the network variable is applied last, so the final selection
            // matches the synced value.
            SelectTool((MessengerEventToolMenuItemSelected.ToolMenuItemType)_currentSelectedToolTypeIndex.Value);
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            // Runs on owner and remote copies alike; Netcode raises it only when the stored value
            // changes, so sending the same type again does not rerun SelectTool.
            _currentSelectedToolTypeIndex.OnValueChanged += (int previousValue, int newValue) =>
            {
                SelectTool((MessengerEventToolMenuItemSelected.ToolMenuItemType)newValue);
            };

            // Input and menu listeners exist only on the owner, because only the owner can write
            // the network variable.
            if (IsOwner)
            {
                Messenger.AddListener<MessengerEventToolMenuItemSelected>(ToolsManager_ToolMenuItemSelected);
                Messenger.AddListener<MessengerEventSpawnToolActivate>(ToolsManager_SpawnToolActivated);
                Messenger.AddListener<MessengerEventPhysicsToolDroppedGameObject>(ToolsManager_PhysicsToolDroppedGameObject);
                Messenger.AddListener<MessengerEventPhysicsToolGrabbedGameObject>(ToolsManager_PhysicsToolGrabbedGameObject);
                InputManager.Instance.OnFlashlightToggled.AddListener(ToggleFlashlight);
                InputManager.Instance.OnInputContextChanged += OnInputContextChanged;
                InputManager.Instance.OnSlotItemButtonTriggered += OnSlotItemChanged;
            }
        }

        public override void OnNetworkDespawn()
        {
            // Mirrors the owner-only subscriptions made in OnNetworkSpawn.
            if (IsOwner)
            {
                Messenger.RemoveListener<MessengerEventToolMenuItemSelected>(ToolsManager_ToolMenuItemSelected);
                Messenger.RemoveListener<MessengerEventSpawnToolActivate>(ToolsManager_SpawnToolActivated);
                Messenger.RemoveListener<MessengerEventPhysicsToolDroppedGameObject>(ToolsManager_PhysicsToolDroppedGameObject);
                Messenger.RemoveListener<MessengerEventPhysicsToolGrabbedGameObject>(ToolsManager_PhysicsToolGrabbedGameObject);
                InputManager.Instance.OnFlashlightToggled.RemoveListener(ToggleFlashlight);
                InputManager.Instance.OnInputContextChanged -= OnInputContextChanged;
                InputManager.Instance.OnSlotItemButtonTriggered -= OnSlotItemChanged;
            }
            base.OnNetworkDespawn();
        }

        private void OnSlotItemChanged(int slotItemIndex)
        {
            // The slot number is compared directly with the stored enum integer; on a match the
            // press broadcasts None, which deselects every tool.
            if (slotItemIndex == _currentSelectedToolTypeIndex.Value)
            {
                Messenger.Broadcast(new MessengerEventToolMenuItemSelected(MessengerEventToolMenuItemSelected.ToolMenuItemType.None));
                return;
            }

            // Example: pressing slot 2 broadcasts PhysicsTool; ToolsManager_ToolMenuItemSelected
            // receives it and writes the variable, whose change callback calls SelectTool.
            switch (slotItemIndex)
            {
                case 1:
                    Messenger.Broadcast(new MessengerEventToolMenuItemSelected(MessengerEventToolMenuItemSelected.ToolMenuItemType.IgniteTool));
                    break;
                case 2:
                    Messenger.Broadcast(new MessengerEventToolMenuItemSelected(MessengerEventToolMenuItemSelected.ToolMenuItemType.PhysicsTool));
                    break;
                case 3:
                    Messenger.Broadcast(new MessengerEventToolMenuItemSelected(MessengerEventToolMenuItemSelected.ToolMenuItemType.FuseConnectionTool));
                    break;
                case 4:
                    Messenger.Broadcast(new MessengerEventToolMenuItemSelected(MessengerEventToolMenuItemSelected.ToolMenuItemType.EraserTool));
                    break;
                case 5:
                    Messenger.Broadcast(new MessengerEventToolMenuItemSelected(MessengerEventToolMenuItemSelected.ToolMenuItemType.DayNightTimeTool));
                    break;
                default:
                    Debug.LogError($"Unknown slotItemIndex: '{slotItemIndex}'");
                    break;
            }
        }

        private void SelectTool(MessengerEventToolMenuItemSelected.ToolMenuItemType toolType)
        {
            // Every selection first returns to a base state: spawner hidden, use and pick-up tools
            // on, all items off.
            if (_spawnerTool.isActiveAndEnabled)
            {
                _spawnerTool.Disable();
            }

            _useTool.Enable();
            _pickUpTool.Enable();

            DisableAllToolItems();

            switch (toolType)
            {
                // PhysicsTool uses slot 0 and turns the pick-up tool back off.
                case MessengerEventToolMenuItemSelected.ToolMenuItemType.PhysicsTool:
                    SelectToolItemByIndex(0);
                    _pickUpTool.Disable();
                    break;
                case MessengerEventToolMenuItemSelected.ToolMenuItemType.IgniteTool:
                    SelectToolItemByIndex(1);
                    break;
                case MessengerEventToolMenuItemSelected.ToolMenuItemType.FuseConnectionTool:
                    SelectToolItemByIndex(2);
                    break;
                case MessengerEventToolMenuItemSelected.ToolMenuItemType.EraserTool:
                    SelectToolItemByIndex(3);
                    break;
                case MessengerEventToolMenuItemSelected.ToolMenuItemType.DayNightTimeTool:
                    SelectToolItemByIndex(4);
                    break;
                // FiringSystemTool uses slot 5 and likewise disables the pick-up tool.
                case MessengerEventToolMenuItemSelected.ToolMenuItemType.FiringSystemTool:
                    SelectToolItemByIndex(5);
                    _pickUpTool.Disable();
                    break;
                // None and any type without a case, SpawnTool included, leave every item disabled;
                // _currentSelectedTool still refers to the previous item, which is now disabled.
                case MessengerEventToolMenuItemSelected.ToolMenuItemType.None:
                default:
                    DisableAllToolItems();
                    break;
            }
        }

        private void OnInputContextChanged(InputContext context)
        {
            // The flashlight is optional here; when present it is enabled only while the input
            // context is GamePlay.
            if (_flashlightTool == null) return;

            if (context == InputContext.GamePlay)
            {
                _flashlightTool.enabled = true;
            }
            else
            {
                _flashlightTool.enabled = false;
            }
        }

        private void ToggleFlashlight()
        {
            _flashlightTool.Toggle();
        }

        private void ToolsManager_SpawnToolActivated(MessengerEventSpawnToolActivate eventArgs)
        {
            // Broadcast before the spawner is shown: the selection it can trigger ends in
            // DisableAllToolItems, which hides the spawner, so when handled right away it cannot
            // undo the Show that follows.
            Messenger.Broadcast(new MessengerEventToolMenuItemSelected(MessengerEventToolMenuItemSelected.ToolMenuItemType.SpawnTool));
            _spawnerTool.Show(eventArgs.Item);
            _useTool.Disable();
            _pickUpTool.Disable();

            // Announces the spawner as the current item, as SelectToolItemByIndex does for slot
            // items.
            Messenger.Broadcast(new MessengerEventToolItemChanged(_spawnerTool));
        }

        private void ToolsManager_ToolMenuItemSelected(MessengerEventToolMenuItemSelected args)
        {
            // Only the owner subscribes to this event, which matches the variable's owner-only
            // write permission.
            _currentSelectedToolTypeIndex.Value = (int)args.Type;
        }

        private void SelectToolItemByIndex(int itemSlotIndex)
        {
            // An index at or past the array length is ignored, so nothing stays enabled beyond
            // what SelectTool already set.
            if (_toolItems.Length > itemSlotIndex)
            {
                if (_currentSelectedTool != null)
                {
                    _currentSelectedTool.Disable();
                }

                _currentSelectedTool = _toolItems[itemSlotIndex];
                _currentSelectedTool.Enable();
                // SelectTool runs on every copy, so this broadcast comes only from the owner's
                // copy.
                if (IsOwner) { Messenger.Broadcast(new MessengerEventToolItemChanged(_currentSelectedTool)); }
            }
        }

        /// <summary>
        /// While the physics tool holds an object the use tool is off, so the interact input cannot
        /// start a use; dropping the object turns it back on.
        /// </summary>
        private void ToolsManager_PhysicsToolGrabbedGameObject(MessengerEventPhysicsToolGrabbedGameObject arg)
        {
            _useTool.Disable();
        }

        private void ToolsManager_PhysicsToolDroppedGameObject(MessengerEventPhysicsToolDroppedGameObject arg)
        {
            _useTool.Enable();
        }

        private void DisableAllToolItems()
        {
            // Also hides the spawner, so afterwards no tool item and no spawn preview is active.
            foreach (var item in _toolItems)
            {
                item.Disable();
            }
            _spawnerTool.Disable();
        }
    }
}
