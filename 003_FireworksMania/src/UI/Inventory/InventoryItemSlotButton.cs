/*
 * Drives one inventory slot: it holds an item definition and shows its name and icon, or hides
 * itself when the slot is empty. Refresh combines two lock flags. It first resets the slot to the
 * unlocked look, then applies the game lock, which takes precedence over the host lock and either
 * shows a locked placeholder or hides the slot. Setup, setting either lock property and a change
 * in the localized locked text all call Refresh. TryLockItem and TryUnlockItem change the shared
 * locked-item list only on the server. ShowDetails broadcasts the item to the details panel, and
 * OnClick raises Clicked.
 */
using System;
using FireworksMania.Common;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Doozy.Runtime.UIManager.Components;

namespace FireworksMania.UI.Inventory
{
    public class InventoryItemSlotButton : MonoBehaviour
    {
        private BaseInventoryEntityDefinition _item;
        [Header("Localization")]
        [SerializeField] private LocalizedString _lockedLocalizedString;
        [Header("Icons")]
        [SerializeField] private Image _itemIcon;
        [SerializeField] private GameObject _lockedVisual;
        [SerializeField] private GameObject _lockedByHostVisual;
        [Header("Parts")]
        [SerializeField] private TextMeshProUGUI _nameLabel;

        [SerializeField] private UIButton _selectItemButton;
        [SerializeField] private UIButton _unlockButton;
        /// <summary>
        /// Fallback text, used until the localized string reports a value through StringChanged.
        /// </summary>
        private string _lockedText = "Locked";
        private bool _isLockedByHost = false;
        private bool _isLockedByGame = false;
        /// <summary>
        /// When false, a game-locked item hides its whole slot instead of showing the locked
        /// placeholder.
        /// </summary>
        private bool _showInInventoryWhenLockedByGame = true;

        /// <summary>
        /// Raised by OnClick with this slot's item, which is null for an empty slot.
        /// </summary>
        public Action<BaseInventoryEntityDefinition> Clicked;

        public bool IsLockedByHost
        {
            get => _isLockedByHost;
            set
            {
                _isLockedByHost = value;
                Refresh();
            }
        }

        public bool IsLockedByGame
        {
            get => _isLockedByGame;
            set
            {
                _isLockedByGame = value;
                Refresh();
            }
        }

        public BaseInventoryEntityDefinition Item => _item;

        private void Awake()
        {
            _itemIcon.CheckNotNull(this);
            _lockedVisual.CheckNotNull(this);
            _lockedByHostVisual.CheckNotNull(this);
            _nameLabel.CheckNotNull(this);
            _selectItemButton.CheckNotNull(this);
            _unlockButton.CheckNotNull(this);
            _lockedLocalizedString.CheckNotNull(this);
            // Subscribing to StringChanged makes the localization system load the string and
            // report later language changes, keeping _lockedText in step.
            _lockedLocalizedString.StringChanged += LockedLocalizedString_StringChanged;
        }

        private void OnDestroy()
        {
            _lockedLocalizedString.StringChanged -= LockedLocalizedString_StringChanged;
        }

        /// <summary>
        /// Writes the game-lock fields directly instead of through the property, so Refresh runs
        /// once rather than once per field. The host lock is left unchanged.
        /// </summary>
        public void Setup(
            BaseInventoryEntityDefinition item, 
            bool isLockedByGame, 
            bool showInInventoryWhenLockedByGame)
        {
            _item = item;
            _isLockedByGame = isLockedByGame;
            _showInInventoryWhenLockedByGame = showInInventoryWhenLockedByGame;
            Refresh();
        }

        private void LockedLocalizedString_StringChanged(string value)
        {
            // This can fire before Setup, while _item is still null. In that case Refresh just
            // hides the slot.
            _lockedText = value;
            Refresh();
        }

        private void Refresh()
        {
            if (_item != null)
            {
                // Reactivated first, so a slot hidden earlier as empty or game-locked can show
                // again.
                this.gameObject.SetActive(true);
                RefreshText();
                RefreshIcon();
                // Every refresh starts from the unlocked look, so flags cleared since the last
                // call leave no stale overlay.
                _lockedVisual.gameObject.SetActive(false);
                RefreshLockedByHost(false);

                if (IsLockedByGame)
                {
                    if (_showInInventoryWhenLockedByGame)
                    {
                        _itemIcon.gameObject.SetActive(false);
                        _lockedVisual.gameObject.SetActive(true);
                        // Replaces the item name that RefreshText just wrote with the localized
                        // locked text.
                        _nameLabel.text = _lockedText;
                        _selectItemButton.interactable = false;
                    }
                    else
                    {
                        this.gameObject.SetActive(false);
                    }
                }
                else
                {
                    // The host lock applies only when the game lock is off. A host-locked slot
                    // shows its overlay, disables selection and shows the unlock button.
                    RefreshLockedByHost(_isLockedByHost);
                }
            }
            else
            {
                this.gameObject.SetActive(false);
            }
        }

        private void RefreshText()
        {
            _nameLabel.text = _item.ItemName;
        }

        private void RefreshIcon()
        {
            // A null icon keeps whatever sprite the image already had, but the icon object is
            // still made visible.
            if (_item.Icon != null)
            {
                _itemIcon.sprite = _item.Icon;
            }

            _itemIcon.gameObject.SetActive(true);
        }

        private void RefreshLockedByHost(bool isLocked)
        {
            if (isLocked)
            {
                _lockedByHostVisual.gameObject.SetActive(true);
                _selectItemButton.interactable = false;
                _unlockButton.gameObject.SetActive(true);
            }
            else
            {
                _lockedByHostVisual.gameObject.SetActive(false);
                _selectItemButton.interactable = true;
                _unlockButton.gameObject.SetActive(false);
            }
        }

        public void TryLockItem()
        {
            // Only the server changes the locked list; on clients the call does nothing. It reads
            // _item.Id, so the slot needs an item.
            if (Unity.Netcode.NetworkManager.Singleton.IsServer)
            {
                SharedNetworkManager.Instance.AddLockedItem(_item.Id);
            }
        }

        public void TryUnlockItem()
        {
            if (Unity.Netcode.NetworkManager.Singleton.IsServer)
            {
                SharedNetworkManager.Instance.RemoveLockedItem(_item.Id);
            }
        }

        public void ShowDetails()
        {
            // InventoryItemDetailsUIController listens for this event to show the item's name and
            // icon.
            Messenger.Broadcast(new MessengerEventInventoryItemSelected(_item));
        }

        public void OnClick()
        {
            Clicked?.Invoke(_item);
        }
    }
}
