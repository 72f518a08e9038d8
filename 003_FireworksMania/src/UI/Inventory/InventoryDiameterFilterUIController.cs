using System;
using System.Collections.Generic;
using System.Linq;
using Doozy.Runtime.UIManager;
using Doozy.Runtime.UIManager.Components;
using Doozy.Runtime.UIManager.Containers;
using FireworksMania.Core;
using FireworksMania.Core.Behaviors;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Extensions;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.UI;
using FireworksMania.Core.Utilities;
using FireworksMania.Inventory;
using FireworksMania.ScriptableObjects.EntityDefinitions;
using Steamworks.Data;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace FireworksMania.UI.Inventory
{
    public class InventoryDiameterFilterUIController : MonoBehaviour
    {
        [Header("General")]
        [SerializeField] private GameObject _inventoryItemContainer;
        [SerializeField] private UIToggleGroup _diameterFilterTabToggleGroup;
        [SerializeField] private TMP_InputField _searchInputField;
        [Header("Prefabs")]
        [SerializeField] private UIToggle _diameterFilterUITogglePrefab;
        [SerializeField] private UIToggle _diameterAllFilterUITogglePrefab;

        private void Awake()
        {
            _diameterFilterTabToggleGroup.CheckNotNull(this);
            _diameterFilterUITogglePrefab.CheckNotNull(this);
            _inventoryItemContainer.CheckNotNull(this);
            _diameterAllFilterUITogglePrefab.CheckNotNull(this);
            Messenger.AddListener<MessengerEventLoadSceneCompleted>(OnLoadSceneCompleted);
        }

        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventLoadSceneCompleted>(OnLoadSceneCompleted);
        }

        private void OnLoadSceneCompleted(MessengerEventLoadSceneCompleted arg)
        {
            Clear();
            Populate();
        }

        private void Populate()
        {
            IEnumerable<EntityDiameterDefinition> diameters = GetPossibleDiameterDefinitions();

            UIToggle allButton = Instantiate(_diameterAllFilterUITogglePrefab, _diameterFilterTabToggleGroup.transform);
            allButton.onToggleValueChangedCallback += (args) =>
            {
                if (args.newValue)
                {
                    InventoryItemSlotButton[] slots = _inventoryItemContainer
                        .GetComponentsInChildren<InventoryItemSlotButton>(true);
                    foreach (var slot in slots)
                    {
                        if (slot.OrNull() != null)
                        {
                            slot.transform.gameObject.SetActive(slot.Item.OrNull() != null && IsShownByInventory(slot));
                        }
                    }
                }
            };
            allButton.AddToToggleGroup(_diameterFilterTabToggleGroup);
            allButton.isOn = true;

            foreach (var diameterDefinition in diameters.OrderBy(x => x.Diameter))
            {
                UIToggle button = Instantiate(_diameterFilterUITogglePrefab, _diameterFilterTabToggleGroup.transform);
                button.onToggleValueChangedCallback += (args) =>
                {
                    if (args.newValue)
                    {
                        InventoryItemSlotButton[] slots = _inventoryItemContainer
                            .GetComponentsInChildren<InventoryItemSlotButton>(true);
                        foreach (var slot in slots)
                        {
                            if (slot.OrNull() != null && slot.Item.OrNull() != null)
                            {
                                IHaveEntityDiameterDefinition itemDiameterDef =
                                    slot.Item.PrefabGameObject.GetComponent<IHaveEntityDiameterDefinition>();
                                bool showItemSlot = itemDiameterDef != null && itemDiameterDef.DiameterDefinition.Diameter ==
                                                      diameterDefinition.Diameter;
                                slot.transform.gameObject.SetActive(showItemSlot && IsShownByInventory(slot));
                            }
                        }
                    }
                };
                button.AddToToggleGroup(_diameterFilterTabToggleGroup);
                button.GetComponentInChildren<TMP_Text>().text = $"{diameterDefinition.Diameter}\"";
            }
        }

        // The inventory's own rules: a slot shows when its item matches the search and is not a locked item hidden while locked
        private bool IsShownByInventory(InventoryItemSlotButton slot)
        {
            string searchQuery = _searchInputField != null ? _searchInputField.text.Trim() : "";
            LockedEntityDefinition lockedDefinition = InventoryManager.Instance.GetLockedEntityDefinition(slot.Item.Id);
            bool isLocked = lockedDefinition != null && !InventoryManager.Instance.IsUnlockedByPlayer(slot.Item.Id);
            return (!isLocked || lockedDefinition.ShowInInventoryWhenLocked)
                && slot.Item.ItemName.IndexOf(searchQuery, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private IEnumerable<EntityDiameterDefinition> GetPossibleDiameterDefinitions()
        {
            List<EntityDiameterDefinition> retVal = new List<EntityDiameterDefinition>();
            InventoryItemSlotButton[] slots = _inventoryItemContainer
                        .GetComponentsInChildren<InventoryItemSlotButton>(true);
            foreach (var slot in slots)
            {
                if (slot.OrNull() != null && slot.Item.OrNull() != null)
                {
                    IHaveEntityDiameterDefinition itemDiameterDef =
                                slot.Item.PrefabGameObject.GetComponent<IHaveEntityDiameterDefinition>();
                    if (itemDiameterDef != null && !retVal.Any(x => x.Id == itemDiameterDef.DiameterDefinition.Id))
                    {
                        retVal.Add(itemDiameterDef.DiameterDefinition);
                    }
                }
            }

            return retVal;
        }

        private void Clear()
        {
            foreach (Transform child in _diameterFilterTabToggleGroup.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }
    }
}
