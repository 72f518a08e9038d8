/*
 * Builds and maintains the inventory grids. It makes one slot button for each item the
 * InventoryManager reports, puts it under the grid registered for that item's entity type, and
 * indexes it by item id. Start hooks the item-added and item-unlocked events, a messenger lock
 * event and the search field, then refreshes the tabs and empties the grids; OnDestroy removes the
 * same hooks. A button's active state is the one signal everything else reads: FilterSingleItem
 * sets it from the search text and the lock rules, and UpdateTabVisibility then shows only the
 * tabs whose grid has an active child. Clicking a slot broadcasts a spawn-tool message unless the
 * item is still locked for the player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Doozy.Runtime.UIManager.Containers;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Common;
using FireworksMania.Inventory;
using FireworksMania.ScriptableObjects.EntityDefinitions;
using FireworksMania.Core;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace FireworksMania.UI.Inventory
{
    public class InventoryUIController : MonoBehaviour
    {
        /// <summary>
        /// Pairs an entity type with the tab that reveals it and the grid that holds its slot
        /// buttons, as set in the inspector.
        /// </summary>
        [System.Serializable]
        public struct EntityTypeGridCombi
        {
            public EntityDefinitionType EntityType;
            public Doozy.Runtime.UIManager.Components.UITab TabButton;
            public GridLayoutGroup Container;
        }

        [Header("General")]
        [SerializeField] private GameObject _fallbackMessageContainer;
        
        [Header("Search")]
        [SerializeField] private TMPro.TMP_InputField _searchInputField;
        
        [Header("Inventory Grids")]
        [SerializeField] private EntityTypeGridCombi[] _entityTypeGridCombinations;

        /// <summary>
        /// Built in Awake from _entityTypeGridCombinations; ToDictionary throws if two entries
        /// share an entity type id, so each type may appear only once.
        /// </summary>
        private Dictionary<string, GridLayoutGroup> _entityTypeGridCombiDictionary;
        
        [Header("UI Prefabs")]
        [Space]
        [SerializeField, FormerlySerializedAs("InventoryItemSlotPrefab")] private InventoryItemSlotButton _inventoryItemSlotPrefab;
        
        /// <summary>
        /// Every slot button created so far, keyed by item id; PopulateGrid uses Add, so a second
        /// added event for the same id throws.
        /// </summary>
        private readonly Dictionary<string, InventoryItemSlotButton> _inventoryButtons = new();
        
        /// <summary>
        /// Stored trimmed; an empty value means no text filter, so every item passes the search
        /// step.
        /// </summary>
        private string _currentSearchQuery = "";
        
        private void Awake()
        {
            // Map our _entityTypeGridCombinations to a dictionary for quick look ups
            _entityTypeGridCombiDictionary = _entityTypeGridCombinations.ToDictionary(
                x => x.EntityType.Id,
                x => x.Container);
        }

        private void Start()
        {
            // Subscribe to events from inventory manager
            InventoryManager.Instance.OnItemAdded += OnInventoryItemAdded;
            InventoryManager.Instance.OnItemUnlocked += OnItemUnlocked;
            
            // Messenger events
            Messenger.AddListener<MessengerEventInventoryEntityStateChanged>(OnMessengerEventInventoryEntityStateChanged);

            // Subscribe to search field changes
            if (_searchInputField != null)
            {
                _searchInputField.onValueChanged.AddListener(OnSearchQueryChanged);
            }
            
            // Tabs are judged here on the grids' children as they stand before ClearContainers
            // runs.
            UpdateTabVisibility();
            ClearContainers();
        }
        
        private void ClearContainers()
        {
            // Clear containers just in case their are deferred-definitions
            foreach (var combi in _entityTypeGridCombinations)
            {
                // Entries whose container fails this check are skipped rather than dereferenced.
                if (combi.Container.OrNull() != null)
                {
                    // Clear container first of all
                    foreach (Transform child in combi.Container.transform)
                    {
                        // Destroy takes effect at the end of the frame, so destroying children
                        // while iterating the transform does not disturb the loop.
                        Destroy(child.gameObject);
                    }
                }
            }
        }

        private void OnDestroy()
        {
            // Removes exactly the handlers Start added, so the manager singleton and the messenger
            // no longer call into this destroyed component.
            InventoryManager.Instance.OnItemAdded -= OnInventoryItemAdded;
            InventoryManager.Instance.OnItemUnlocked -= OnItemUnlocked;

            Messenger.RemoveListener<MessengerEventInventoryEntityStateChanged>(OnMessengerEventInventoryEntityStateChanged);
            
            if (_searchInputField != null)
            {
                _searchInputField.onValueChanged.RemoveListener(OnSearchQueryChanged);
            }
        }

        private void OnMessengerEventInventoryEntityStateChanged(MessengerEventInventoryEntityStateChanged args)
        {
            // Only buttons already created are affected; a lock message for an id with no button
            // is ignored.
            if (_inventoryButtons.TryGetValue(args.EntityId, out InventoryItemSlotButton button))
            {
                button.IsLockedByHost = args.IsLocked;
                UpdateTabVisibility();
            }
        }

        #region Search Functionality

        private void OnSearchQueryChanged(string searchQuery)
        {
            // Trimming makes "  rocket " filter the same as "rocket", and whitespace-only input
            // clears the filter.
            _currentSearchQuery = searchQuery.Trim();
            FilterInventoryItems();
        }

        /// <summary>
        /// Reapplies the filter to every registered button, skipping those whose Item is null, and
        /// recomputes the tabs once at the end rather than per button.
        /// </summary>
        private void FilterInventoryItems()
        {
            // Update visibility of each inventory button based on search query
            foreach (KeyValuePair<string, InventoryItemSlotButton> entry in _inventoryButtons)
            {
                InventoryItemSlotButton button = entry.Value;
                BaseInventoryEntityDefinition item = button.Item;
                if (item == null)
                {
                    continue;
                }
                
                FilterSingleItem(button, item);
            }
            
            UpdateTabVisibility();
        }
        
        /// <summary>
        /// With a non-empty query, the item name must contain it, ignoring case: "ROCK" matches
        /// "Big Rocket". A matching item is still hidden if it is locked and its locked definition
        /// does not ask to be shown while locked. A non-matching item is hidden whatever its lock
        /// state.
        /// </summary>
        internal void FilterSingleItem(InventoryItemSlotButton button, BaseInventoryEntityDefinition item)
        {
            if (item == null)
            {
                return;
            }
            
            bool matches = true;
            
            // Apply search filter
            if (!string.IsNullOrEmpty(_currentSearchQuery))
            {
                matches = item.ItemName.IndexOf(_currentSearchQuery, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            
            // Final visibility decision
            if (matches)
            {
                LockedEntityDefinition lockedDefinition = InventoryManager.Instance.GetLockedEntityDefinition(item.Id);
                // Locked means a locked definition exists and the player has not unlocked the
                // item. With no definition, isLocked is false, so the null-coalesced false below
                // does not hide the item.
                bool isLocked = lockedDefinition != null && !InventoryManager.Instance.IsUnlockedByPlayer(item.Id);
                bool showInInventoryWhenLocked = lockedDefinition?.ShowInInventoryWhenLocked ?? false;

                // We don't show if the item is locked, and has not explicitly been set to show when in a locked state
                if (isLocked && showInInventoryWhenLocked == false)
                {
                    button.gameObject.SetActive(false);
                    return;
                }

                button.gameObject.SetActive(true);
            }
            else
            {
                button.gameObject.SetActive(false);
            }
        }
        
        #endregion

        private void OnItemUnlocked(BaseInventoryEntityDefinition item)
        {
            if (_inventoryButtons.TryGetValue(item.Id, out InventoryItemSlotButton button))
            {
                // The whole list is refiltered because the lock test in FilterSingleItem may now
                // let this previously hidden item show.
                button.IsLockedByGame = false;
                FilterInventoryItems();
            }
        }

        private void OnInventoryItemAdded(BaseInventoryEntityDefinition item)
        {
            // Items whose entity type id has no registered grid get no button and are only logged.
            if (_entityTypeGridCombiDictionary.TryGetValue(item.EntityDefinitionType.Id, out GridLayoutGroup container))
            {
                PopulateGrid(item, container);

                // Apply current filters to the newly added button
                if (_inventoryButtons.TryGetValue(item.Id, out InventoryItemSlotButton button))
                {
                    // PopulateGrid has just registered this button, so the current search and lock
                    // rules apply at once instead of at the next query change.
                    FilterSingleItem(button, item);
                }

                UpdateTabVisibility();
            }
            else
            {
                Debug.LogWarning($"Unable to find inventory container for '{item.Id}' with type '{item?.EntityDefinitionType}' (InstanceId: '{item?.EntityDefinitionType.GetInstanceID()}')", item);
            }
        }

        private void PopulateGrid(BaseInventoryEntityDefinition item, GridLayoutGroup grid)
        {
            // The click handler is wired before Setup, and Setup receives the same lock pair that
            // FilterSingleItem computes, so the slot's own state and the filter agree.
            var instance = Instantiate(_inventoryItemSlotPrefab, grid.transform);

            instance.Clicked += OnInventoryButtonClicked;
            
            // Check if its locked
            LockedEntityDefinition lockedDefinition = InventoryManager.Instance.GetLockedEntityDefinition(item.Id);
            bool isLocked = lockedDefinition != null && !InventoryManager.Instance.IsUnlockedByPlayer(item.Id);
            bool showInInventoryWhenLocked = lockedDefinition?.ShowInInventoryWhenLocked ?? false;
            
            instance.Setup(item, isLocked, showInInventoryWhenLocked);

            // Register
            _inventoryButtons.Add(item.Id, instance);
        }
        
        /// <summary>
        /// A tab is shown when at least one child of its grid has activeSelf set. The fallback
        /// message depends only on whether any button is registered, not on whether any is visible:
        /// three registered but all filtered out still keeps it hidden.
        /// </summary>
        private void UpdateTabVisibility()
        {
            foreach (var combi in _entityTypeGridCombinations)
            {
                bool hasActiveChild = false;

                // Check if this category has any active children
                foreach (Transform child in combi.Container.transform)
                {
                    if (child.gameObject.activeSelf)
                    {
                        hasActiveChild = true;
                        break;
                    }
                }

                // The UIContainer is read from the tab button's GameObject, so each TabButton must
                // carry one.
                var container = combi.TabButton.GetComponent<UIContainer>();
                container.ShowHide(hasActiveChild);
            }
            
            if (_fallbackMessageContainer != null)
            {
                if (_inventoryButtons.Keys.Any() == false)
                {
                    _fallbackMessageContainer.SetActive(true);
                }
                else
                {
                    _fallbackMessageContainer.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Spawning happens when there is no locked definition or the player has unlocked the item.
        /// An item shown through ShowInInventoryWhenLocked can be clicked but broadcasts nothing
        /// while it stays locked.
        /// </summary>
        private void OnInventoryButtonClicked(BaseInventoryEntityDefinition item)
        {
            // We check for when a locked definition still exists (but is not locked to player) just for showInInventoryWhenLocked case
            LockedEntityDefinition lockedDefinition = InventoryManager.Instance.GetLockedEntityDefinition(item.Id);
            bool isLocked = lockedDefinition != null && !InventoryManager.Instance.IsUnlockedByPlayer(item.Id);
            if (lockedDefinition == null || !isLocked)
            {
                Messenger.Broadcast(new MessengerEventSpawnToolActivate(item));
            }
        }
        
        /// <summary>
        /// Forwards to FireworksManager; this controller keeps no record of spawned items itself.
        /// </summary>
        public void ClearPlayerSpawnedItems()
        {
            FireworksManager.Instance.ClearPlayerSpawnedItems();
        }
    }
}
