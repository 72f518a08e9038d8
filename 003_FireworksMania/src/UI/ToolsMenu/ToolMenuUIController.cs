/*
 * Drives a radial tool menu. Each frame it maps the radial stick direction to one menu item and
 * fakes hover by calling that item's pointer enter and exit handlers directly. The child
 * ToolMenuButtons forward those calls to the tooltip view. The public select methods broadcast the
 * chosen tool type through Messenger. Quick save and load go to the blueprint manager with a token
 * tied to this object's lifetime, and their buttons are shown only to the host once the local
 * player spawns.
 */
using Cysharp.Threading.Tasks;
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using FireworksMania.Input;
using System;
using System.Threading;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FireworksMania.UI.ToolsMenu
{
    public class ToolMenuUIController : MonoBehaviour
    {
        [SerializeField]
        private ToolMenuButtonTooltipView _toolMenuButtonTooltipView;

        [Header("Menu Items")]
        [SerializeField]
        private GameObject[] _toolMenuItems;

        [Header("Special Buttons")]
        [SerializeField]
        private GameObject _quickLoadButton;
        [SerializeField]
        private GameObject _quickSaveButton;

        /// <summary>
        /// The stick magnitude must exceed this before any item is picked; smaller input clears the
        /// selection.
        /// </summary>
        private readonly float _deadzone = 0.5f;
        /// <summary>
        /// Item currently treated as hovered. Enter fires once per change, and exit goes to the
        /// previously hovered item.
        /// </summary>
        private GameObject _currentlySelectedMenuItem;

        private CancellationToken _cancellationToken;

        private void Awake()
        {
            // This token is cancelled when this component is destroyed; it is handed to quick load
            // and quick save.
            _cancellationToken = this.GetCancellationTokenOnDestroy();
            Preconditions.CheckNotNull(_cancellationToken, this);

            Preconditions.CheckNotNull(_quickLoadButton, this);
            Preconditions.CheckNotNull(_quickSaveButton, this);
            Preconditions.CheckNotNull(_toolMenuButtonTooltipView, this);

            // The listener is removed again in OnDestroy, so the messenger keeps no callback to a
            // destroyed controller.
            Messenger.AddListener<MessengerEventOwnerPlayerSpawned>(OnOwnerPlayerSpawned);
        }

        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventOwnerPlayerSpawned>(OnOwnerPlayerSpawned);
        }

        private void Start()
        {
            // Every child ToolMenuButton, including those reached through the radial path, routes
            // hover into the tooltip view. The view is then hidden so nothing shows before the
            // first hover.
            var toolMenuButtons = GetComponentsInChildren<ToolMenuButton>();

            foreach (var toolMenuButton in toolMenuButtons)
            {
                toolMenuButton.OnPointerEntered += (button) =>
                {
                    _toolMenuButtonTooltipView.Show(button);
                };

                toolMenuButton.OnPointerExited += (button) =>
                {
                    _toolMenuButtonTooltipView.Hide();
                };
            }

            _toolMenuButtonTooltipView.Hide();
        }

        private void OnOwnerPlayerSpawned(MessengerEventOwnerPlayerSpawned arg)
        {
            // Only the host is offered quick load and save; on clients both buttons are hidden.
            _quickLoadButton.SetActive(NetworkManager.Singleton.IsHost);
            _quickSaveButton.SetActive(NetworkManager.Singleton.IsHost);
        }

        private void Update()
        {
            var radialInput = InputManager.Instance.RadialNavigate;

            if (radialInput != Vector2.zero && radialInput.magnitude > _deadzone)
            {
                radialInput.Normalize();
                // Atan2(x, y) measures the angle from straight up, turning clockwise toward +x. Up
                // gives 0, right gives 90, and left gives -90, which the next line wraps to 270.
                float angle = Mathf.Atan2(radialInput.x, radialInput.y) * Mathf.Rad2Deg;

                if (angle < 0) angle += 360f;

                float segmentAngle = 360f / _toolMenuItems.Length;
                // Each segment is centred on its item. With 4 items each spans 90 degrees: item 0
                // covers 315 to 45, item 1 covers 45 to 135, and so on.
                float offsetAngle = segmentAngle * 0.5f;

                for (int i = 0; i < _toolMenuItems.Length; i++)
                {
                    float startAngle = (i * segmentAngle - offsetAngle) % 360f;
                    if (startAngle < 0) startAngle += 360f;

                    float endAngle = ((i + 1) * segmentAngle - offsetAngle) % 360f;
                    if (endAngle < 0) endAngle += 360f;

                    // Item 0's range wraps past 360, so its start is above its end and the test
                    // becomes an OR. The bounds are strict, so input exactly on a border (45 with
                    // 4 items) matches no segment and falls through to the clear-selection path.
                    bool isWithinSegment = (startAngle < endAngle)
                        ? (angle > startAngle && angle < endAngle)
                        : (angle > startAngle || angle < endAngle); // Handle wrap-around case

                    if (isWithinSegment)
                    {
                        GameObject selectedItem = _toolMenuItems[i];

                        // A null slot is skipped. If no other segment matches, the selection is
                        // cleared below.
                        if (selectedItem != null)
                        {
                            if (selectedItem == _currentlySelectedMenuItem)
                            {
                                // Returning early stops the hovered item from getting an enter
                                // call every frame.
                                return; // Already selected
                            }
                            else
                            {
                                if (_currentlySelectedMenuItem.OrNull() != null)
                                {
                                    ExecuteOnPointerExit(_currentlySelectedMenuItem);
                                }

                                _currentlySelectedMenuItem = selectedItem;
                                ExecuteOnPointerEnter(_currentlySelectedMenuItem);
                                return;
                            }
                        }
                    }
                }
            }

            // No input or invalid selection, handle focus out
            if (_currentlySelectedMenuItem.OrNull() != null)
            {
                // Reached only when no segment took the input. The previously hovered item gets
                // its exit once, then the field is cleared.
                ExecuteOnPointerExit(_currentlySelectedMenuItem);
            }

            _currentlySelectedMenuItem = null;
        }

        private void ExecuteOnPointerEnter(GameObject gameobject)
        {
            var pointerHandlers = gameobject.GetComponents<IPointerEnterHandler>();

            foreach (var handler in pointerHandlers)
            {
                // Null event data is passed. ToolMenuButton ignores it, but any other enter
                // handler on the item must accept null too.
                handler.OnPointerEnter(null);
            }
        }

        private void ExecuteOnPointerExit(GameObject gameobject)
        {
            var pointerHandlers = gameobject.GetComponents<IPointerExitHandler>();

            foreach (var handler in pointerHandlers)
            {
                handler.OnPointerExit(null);
            }
        }

        /// <summary>
        /// Closing the menu sends exit to every item, not just the hovered one, and hides the
        /// tooltip. This way no hover state or tooltip carries over to the next opening.
        /// </summary>
        private void OnDisable()
        {
            foreach (var toolMenuItem in _toolMenuItems)
            {
                ExecuteOnPointerExit(toolMenuItem);
            }

            _currentlySelectedMenuItem = null;

            if (_toolMenuButtonTooltipView != null)
            {
                _toolMenuButtonTooltipView.Hide();
            }
        }

        public void SelectNoneTool()
        {
            SelectToolMenuItem(MessengerEventToolMenuItemSelected.ToolMenuItemType.None);
        }

        public void SelectDayNightTimeTool()
        {
            SelectToolMenuItem(MessengerEventToolMenuItemSelected.ToolMenuItemType.DayNightTimeTool);
        }

        public void SelectPhysicsTool()
        {
            SelectToolMenuItem(MessengerEventToolMenuItemSelected.ToolMenuItemType.PhysicsTool);
        }

        public void SelectFiringSystemTool()
        {
            SelectToolMenuItem(MessengerEventToolMenuItemSelected.ToolMenuItemType.FiringSystemTool);
        }

        public void SelectIgnitorTool()
        {
            SelectToolMenuItem(MessengerEventToolMenuItemSelected.ToolMenuItemType.IgniteTool);
        }

        public void SelectFuseConnectionTool()
        {
            SelectToolMenuItem(MessengerEventToolMenuItemSelected.ToolMenuItemType.FuseConnectionTool);
        }

        public void SelectEraserTool()
        {
            SelectToolMenuItem(MessengerEventToolMenuItemSelected.ToolMenuItemType.EraserTool);
        }

        /// <summary>
        /// ToolbarUIController receives this broadcast and switches on the matching toolbar slot;
        /// None clears every slot.
        /// </summary>
        private void SelectToolMenuItem(MessengerEventToolMenuItemSelected.ToolMenuItemType type)
        {
            Messenger.Broadcast(new MessengerEventToolMenuItemSelected(type));
        }

        public void QuickLoad()
        {
            FireworksManager.Instance.BlueprintManager.QuickLoad(_cancellationToken);
        }

        public void QuickSave()
        {
            FireworksManager.Instance.BlueprintManager.QuickSave(_cancellationToken);
        }
    }
}
