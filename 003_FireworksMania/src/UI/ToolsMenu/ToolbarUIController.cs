/*
 * Keeps the toolbar slot toggles in step with the tool chosen in the menu. On each
 * MessengerEventToolMenuItemSelected broadcast, it turns on the slot for that tool. For a type
 * with no slot here, such as None or FiringSystemTool, it turns all five slots off. The listener
 * is active from Start until OnDestroy.
 */
using Doozy.Runtime.UIManager.Components;
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

namespace FireworksMania.UI.ToolsMenu
{
    public class ToolbarUIController : MonoBehaviour
    {
        [Header("Slot Items")]
        [SerializeField]
        private Doozy.Runtime.UIManager.Components.UIToggle _igniteToolSlotItem;
        [SerializeField]
        private Doozy.Runtime.UIManager.Components.UIToggle _fuseToolSlotItem;
        [SerializeField]
        private Doozy.Runtime.UIManager.Components.UIToggle _physicsToolSlotItem;
        [SerializeField]
        private Doozy.Runtime.UIManager.Components.UIToggle _eraseToolSlotItem;
        [SerializeField]
        private Doozy.Runtime.UIManager.Components.UIToggle _dayNightTimeToolSlotItem;

        [Header("Toogle Group")]
        [SerializeField]
        private Doozy.Runtime.UIManager.Components.UIToggleGroup _toggleGroup;

        private void Start()
        {
            // Registered in Start, so a selection broadcast before this component's Start has run
            // is not seen.
            Messenger.AddListener<MessengerEventToolMenuItemSelected>(OnToolMenuItemSelected);
        }

        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventToolMenuItemSelected>(OnToolMenuItemSelected);
        }

        private void OnToolMenuItemSelected(MessengerEventToolMenuItemSelected arg)
        {
            switch (arg.Type)
            {
                // Each case turns on only the slot for the chosen tool; this method does not
                // switch the other slots off itself.
                case MessengerEventToolMenuItemSelected.ToolMenuItemType.IgniteTool:
                    _igniteToolSlotItem.SetIsOn(true, true, true);
                    break;
                case MessengerEventToolMenuItemSelected.ToolMenuItemType.PhysicsTool:
                    _physicsToolSlotItem.SetIsOn(true, true, true);
                    break;
                case MessengerEventToolMenuItemSelected.ToolMenuItemType.FuseConnectionTool:
                    _fuseToolSlotItem.SetIsOn(true, true, true);
                    break;
                case MessengerEventToolMenuItemSelected.ToolMenuItemType.EraserTool:
                    _eraseToolSlotItem.SetIsOn(true, true, true);
                    break;
                case MessengerEventToolMenuItemSelected.ToolMenuItemType.DayNightTimeTool:
                    _dayNightTimeToolSlotItem.SetIsOn(true, true, true);
                    break;
                // Reached by None, FiringSystemTool and any other type without a slot here; all
                // five slots are set off.
                default:
                    _igniteToolSlotItem.SetIsOn(false, true, true);
                    _physicsToolSlotItem.SetIsOn(false, true, true);
                    _fuseToolSlotItem.SetIsOn(false, true, true);
                    _eraseToolSlotItem.SetIsOn(false, true, true);
                    _dayNightTimeToolSlotItem.SetIsOn(false, true, true);
                    break;
            }
        }
    }
}
