/*
 * Builds the diameter filter tabs for the inventory after each scene load. Clear destroys the old
 * toggles. Populate then collects the distinct diameter definitions from the item slots under the
 * inventory container. It adds an "all" toggle that starts on, plus one toggle per diameter in
 * ascending order, each labelled with its diameter and a double-quote mark. Switching a toggle on
 * walks every slot, inactive ones included, and shows only the matching slots. Each shown slot is
 * then passed to InventoryUIController.FilterSingleItem, which applies its own per-item filtering.
 */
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
        [Header("Prefabs")]
        [SerializeField] private UIToggle _diameterFilterUITogglePrefab;
        [SerializeField] private UIToggle _diameterAllFilterUITogglePrefab;

        private void Awake()
        {
            _diameterFilterTabToggleGroup.CheckNotNull(this);
            _diameterFilterUITogglePrefab.CheckNotNull(this);
            _inventoryItemContainer.CheckNotNull(this);
            _diameterAllFilterUITogglePrefab.CheckNotNull(this);
            // Added in Awake and removed in OnDestroy, so the tabs rebuild on each completed scene
            // load while this object exists.
            Messenger.AddListener<MessengerEventLoadSceneCompleted>(OnLoadSceneCompleted);
        }

        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventLoadSceneCompleted>(OnLoadSceneCompleted);
        }

        private void OnLoadSceneCompleted(MessengerEventLoadSceneCompleted arg)
        {
            // Clear runs first so tabs from the previous scene don't pile up with the new ones.
            // Since Destroy is deferred, the old toggles are still children while Populate runs.
            Clear();
            Populate();
        }

        private void Populate()
        {
            IEnumerable<EntityDiameterDefinition> diameters = GetPossibleDiameterDefinitions();
            // Found once per Populate and captured by every toggle callback below.
            InventoryUIController inventoryUIController = FindObjectOfType<InventoryUIController>();

            UIToggle allButton = Instantiate(_diameterAllFilterUITogglePrefab, _diameterFilterTabToggleGroup.transform);
            // The all filter shows every slot that holds an item and hides empty ones. It then
            // hands each slot to InventoryUIController for its own filtering.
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
                            slot.transform.gameObject.SetActive(slot.Item.OrNull() != null);
                            inventoryUIController.FilterSingleItem(slot, slot.Item);
                        }
                    }
                }
            };
            allButton.AddToToggleGroup(_diameterFilterTabToggleGroup);
            // Selects the all tab by default after every rebuild.
            allButton.isOn = true;

            // Tabs are created in ascending Diameter order. For example, definitions of 3, 1 and 2
            // give the tabs 1, 2, 3.
            foreach (var diameterDefinition in diameters.OrderBy(x => x.Diameter))
            {
                UIToggle button = Instantiate(_diameterFilterUITogglePrefab, _diameterFilterTabToggleGroup.transform);
                // The foreach variable diameterDefinition is captured fresh on each iteration in
                // C#, so each callback compares against its own diameter.
                button.onToggleValueChangedCallback += (args) =>
                {
                    if (args.newValue)
                    {
                        InventoryItemSlotButton[] slots = _inventoryItemContainer
                            .GetComponentsInChildren<InventoryItemSlotButton>(true);
                        foreach (var slot in slots)
                        {
                            // Empty slots are skipped here. They keep whatever visibility they
                            // already had, which is hidden if the all filter ran before.
                            if (slot.OrNull() != null && slot.Item.OrNull() != null)
                            {
                                IHaveEntityDiameterDefinition itemDiameterDef =
                                    slot.Item.PrefabGameObject.GetComponent<IHaveEntityDiameterDefinition>();
                                // An item whose prefab lacks IHaveEntityDiameterDefinition never
                                // matches a diameter tab, so it is hidden. Matching compares the
                                // Diameter value, not the definition Id.
                                bool showItemSlot = itemDiameterDef != null && itemDiameterDef.DiameterDefinition.Diameter ==
                                                      diameterDefinition.Diameter;
                                slot.transform.gameObject.SetActive(showItemSlot);
                                if (showItemSlot)
                                {
                                    inventoryUIController.FilterSingleItem(slot, slot.Item);
                                }
                            }
                        }
                    }
                };
                button.AddToToggleGroup(_diameterFilterTabToggleGroup);
                // The label is the diameter followed by a double quote, so 3 becomes 3".
                button.GetComponentInChildren<TMP_Text>().text = $"{diameterDefinition.Diameter}\"";
            }
        }

        /// <summary>
        /// Collects the diameter definitions used by items in all slots, inactive ones included,
        /// keeping the first definition seen for each Id. Two definitions with different Ids but
        /// equal Diameter each get their own tab. If no item has a diameter, only the all tab is
        /// built.
        /// </summary>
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

        /// <summary>
        /// Destroys every child of the toggle group, including the all tab. The objects actually
        /// disappear at the end of the frame.
        /// </summary>
        private void Clear()
        {
            foreach (Transform child in _diameterFilterTabToggleGroup.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }
    }
}
