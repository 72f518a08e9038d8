/*
 * Shows the name and icon of the inventory item from the latest item-selected Messenger event,
 * which InventoryItemSlotButton.ShowDetails broadcasts. The listener is added in Start and removed
 * in OnDestroy, so selections broadcast before Start are not shown.
 */
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using TMPro;
using UnityEngine;
using Image = UnityEngine.UI.Image;

namespace FireworksMania.UI.Inventory
{
    public class InventoryItemDetailsUIController : MonoBehaviour
    {
        [SerializeField] private TMP_Text _nameLabel;
        [SerializeField] private Image _image;

        private void Start()
        {
            Messenger.AddListener<MessengerEventInventoryItemSelected>(OnInventoryItemSelected);
        }

        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventInventoryItemSelected>(OnInventoryItemSelected);
        }

        private void OnInventoryItemSelected(MessengerEventInventoryItemSelected arg)
        {
            _nameLabel.text = arg.Item.ItemName;
            _image.sprite = arg.Item.Icon;
        }
    }
}
