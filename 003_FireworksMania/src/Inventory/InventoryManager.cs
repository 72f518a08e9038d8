/*
 * Tracks which entity definitions are offered as inventory items and which of them the player has
 * unlocked. A single instance registers itself in Awake. There it takes the
 * EntityDefinitionRepository from DependencyResolver, loads permanent unlocks from
 * UnlockedItems.json under the persistent data path, starts an empty in-memory set of temporary
 * unlocks, and subscribes to unlock messages. Start fills Items from the repository's current
 * definitions, and later repository additions arrive through OnAdded. An unlock message records
 * the entity in the permanent or the temporary set and saves the file when a permanent entry is
 * new. It then shows a localized notification, raises OnItemUnlocked and records an analytics
 * event.
 */
using Cysharp.Threading.Tasks;
using FireworksMania.Common;
using FireworksMania.Core;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using FireworksMania.Interactions;
using FireworksMania.Persistance;
using FireworksMania.ScriptableObjects.EntityDefinitions;
using FireworksMania.UI;
using Unity.Netcode;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.Localization.SmartFormat;

namespace FireworksMania.Inventory
{
    public class InventoryManager : MonoBehaviour
    {
        /// <summary>
        /// Keyed by entity Id; AddItem refuses duplicate Ids, so each Id maps to exactly one
        /// definition.
        /// </summary>
        [HideInInspector] 
        public IDictionary<string, BaseInventoryEntityDefinition> Items = new Dictionary<string, BaseInventoryEntityDefinition>();
        private readonly IPersistenceService _persistenceService = new PersistenceService();
        
        [Header("Localization")]
        
        [SerializeField] private UnityEngine.Localization.LocalizedString _itemUnlockedTitleLocalizedString;
        /// <summary>
        /// Cached text set by the StringChanged handlers in SetupLocalizedStrings; it stays null
        /// until the localization system first delivers a value.
        /// </summary>
        private string _itemUnlockedTitleText;
        
        [SerializeField] private UnityEngine.Localization.LocalizedString _itemUnlockedPermanentlyLocalizedString;
        private string _itemUnlockedPermanentlyText;
        
        [SerializeField] private UnityEngine.Localization.LocalizedString _itemUnlockedTemporarilyLocalizedString;
        private string _itemUnlockedTemporarilyText;

        /// <summary>
        /// These are plain delegate fields, so assigning with = replaces every existing handler;
        /// subscribers should use +=.
        /// </summary>
        public Action<BaseInventoryEntityDefinition> OnItemAdded;
        public Action<BaseInventoryEntityDefinition> OnItemRemoved;
        public Action<BaseInventoryEntityDefinition> OnItemUnlocked;
        
        private EntityDefinitionRepository _entityDefinitionRepository;

        private PlayerProgressData _permanentUnlockedItems;
        private string _unlockedItemDataFilePath;

        /// <summary>
        /// Created fresh in InitializeUnlockedItems and never passed to SaveToFile, so temporary
        /// unlocks last only as long as this manager instance.
        /// </summary>
        private PlayerProgressData _temporarilyUnlockedItems;

        [Serializable]
        private class PlayerProgressData
        {
            /// <summary>
            /// Only this list is serialized, under the JSON name UnlockedItems; the dictionary
            /// below is private and not marked for serialization, and is rebuilt from the list.
            /// </summary>
            [JsonProperty("UnlockedItems")]
            private List<UnlockedItemData> _unlockedItemsAsList = new List<UnlockedItemData>();
            private Dictionary<string, UnlockedItemData> _unlockedItemsAsDictionary;

            public bool IsUnlocked(string entityId)
            {
                return UnlockedItemsAsDictionary.ContainsKey(entityId);
            }

            /// <summary>
            /// Adds to both the dictionary and the list so the serialized list stays in step with
            /// lookups; the false result for an Id already present lets the caller skip a save.
            /// </summary>
            public bool TryAdd(UnlockedItemData unlockData)
            {
                if (UnlockedItemsAsDictionary.ContainsKey(unlockData.EntityId))
                {
                    return false;
                }

                UnlockedItemsAsDictionary.Add(unlockData.EntityId, unlockData);
                _unlockedItemsAsList.Add(unlockData);
                return true;
            }

            /// <summary>
            /// Built on first access from the list as loaded; a file that holds the same EntityId
            /// twice makes ToDictionary throw here.
            /// </summary>
            private Dictionary<string, UnlockedItemData> UnlockedItemsAsDictionary => _unlockedItemsAsDictionary ??= _unlockedItemsAsList.ToDictionary(x => x.EntityId, x => x);
        }

        [Serializable]
        private struct UnlockedItemData
        {
            public string EntityId { get; set; }
            public DateTimeOffset DatetimeUtc { get; set; }
            public string GameVersion { get; set; }
        }

        private static InventoryManager _instance;
        public static InventoryManager Instance => _instance;

        private void Awake()
        {
            // A second InventoryManager throws rather than replacing the first, so only one may
            // exist at a time.
            if (_instance != null)
            {
                throw new UnityException("InventoryManager instance already exists - this cannot happen!");
            }
            
            _instance = this;
            
            // The repository has to be resolved before OnAdded is subscribed below. Unlock data is
            // loaded in Awake so that IsUnlockedByPlayer already works when other components, such
            // as ItemUnlocker, run Start.
            InitializeEntityDefinitionRepository();
            InitializeUnlockedItems();
            SetupLocalizedStrings();
            
            // Paired with the unsubscribe in OnDestroy, as is the Messenger listener below, so
            // neither source keeps calling a destroyed manager.
            _entityDefinitionRepository.OnAdded += EntityDefinitionRepository_OnAdded;
            
            Messenger.AddListener<MessengerEventUnlockEntity>(UnlockEntityId);
        }
        
        private void Start() 
        {
            InitializeInventory();
        }
        
        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventUnlockEntity>(UnlockEntityId);
            _entityDefinitionRepository.OnAdded -= EntityDefinitionRepository_OnAdded;
        }

        private void InitializeEntityDefinitionRepository()
        {
            _entityDefinitionRepository = DependencyResolver.Instance.Get<EntityDefinitionRepository>();
            Preconditions.CheckNotNull(_entityDefinitionRepository, this);
        }

        private void EntityDefinitionRepository_OnAdded(BaseEntityDefinition entityDefinition)
        {
            // Only inventory-type definitions become items; other definitions added to the
            // repository are ignored here.
            if (entityDefinition is BaseInventoryEntityDefinition inventoryEntityDefinition)
            {
                AddItem(inventoryEntityDefinition);
            }
        }

        private void SetupLocalizedStrings()
        {
            // StringChanged delivers the current localized text and fires again whenever the
            // locale changes, which keeps the cached strings used by ShowUnlockPopup up to date.
            _itemUnlockedTitleLocalizedString.StringChanged += value =>
            {
                _itemUnlockedTitleText = value;
            };
            
            _itemUnlockedTemporarilyLocalizedString.StringChanged += value =>
            {
                _itemUnlockedTemporarilyText = value;
            };
            
            _itemUnlockedPermanentlyLocalizedString.StringChanged += value =>
            {
                _itemUnlockedPermanentlyText = value;
            };
        }

        private void InitializeUnlockedItems()
        {
            _unlockedItemDataFilePath = Application.persistentDataPath + "/UnlockedItems.json";
            
            // On a null result the manager starts from an empty record and writes it out, so
            // _permanentUnlockedItems is never null after this method.
            _permanentUnlockedItems = _persistenceService.LoadFromFile<PlayerProgressData>(_unlockedItemDataFilePath);

            if (_permanentUnlockedItems == null)
            {
                _permanentUnlockedItems = new PlayerProgressData();
                SavePermanentUnlockedItemsFile();
            }

            _temporarilyUnlockedItems = new PlayerProgressData();
        }

        /// <summary>
        /// Runs from Start, after Awake has subscribed to OnAdded, and walks the repository's
        /// current list snapshot once.
        /// </summary>
        private void InitializeInventory()
        {
            foreach (BaseEntityDefinition baseEntityDefinition in _entityDefinitionRepository.EntityDefinitionList)
            {
                if (baseEntityDefinition is BaseInventoryEntityDefinition inventoryEntityDefinition)
                {
                    if (inventoryEntityDefinition.PrefabGameObject.GetComponent<NetworkObject>() != null)
                    {
                        AddItem(inventoryEntityDefinition);
                    }
                    else
                    {
                        Debug.LogWarning("EntityDefinition '" + inventoryEntityDefinition.Id + "' not added to inventory as it do not have a NetworkObject component");
                    }
                }
            }
        }

        /// <summary>
        /// The checks run in order: null item, missing prefab, duplicate Id. Any failure logs an
        /// error and returns without raising OnItemAdded.
        /// </summary>
        private void AddItem(BaseInventoryEntityDefinition item)
        {
            if (item.OrNull() == null)
            {
                Debug.LogError("Unable to add 'null' to InventoryManager");
                return;
            }

            if (item.PrefabGameObject.OrNull() == null)
            {
                Debug.LogError("Unable to add '" + item?.ItemName + "' (" + item?.Id + ") to InventoryManager as 'PrefabGameObject' is null");
                return;
            }

            if (Items.ContainsKey(item.Id))
            {
                Debug.LogError("Unable to add '" + item?.ItemName + "' (" + item?.Id + ") to InventoryManager as the Id already exists.");
                return;
            }

            Items.Add(item.Id, item);
            OnItemAdded?.Invoke(item);
        }

        public void RemoveItem(string id)
        {
            // The indexer throws KeyNotFoundException for an unknown id, so callers must pass an
            // Id that is present in Items.
            BaseInventoryEntityDefinition removedItem = Items[id];
            Items.Remove(id);
            OnItemRemoved?.Invoke(removedItem);
        }

        /// <summary>
        /// Handles MessengerEventUnlockEntity broadcasts, such as the one from ItemUnlocker. The
        /// unlock is recorded before Items is checked, so an Id missing from Items is still stored
        /// as unlocked but only logs an error, with no popup, event or analytics.
        /// </summary>
        private void UnlockEntityId(MessengerEventUnlockEntity args)
        {
            var unlockData = new UnlockedItemData
            {
                EntityId = args.EntityId,
                DatetimeUtc = DateTimeOffset.UtcNow,
                GameVersion = Application.version
            };
            
            switch (args.Type)
            {
                // The file is saved only when TryAdd reports a new Id, so repeating an unlock
                // causes no disk write; a repeat still reaches the popup, OnItemUnlocked and
                // analytics below.
                case UnlockTypes.Permanent:
                    if (_permanentUnlockedItems.TryAdd(unlockData))
                    {
                        SavePermanentUnlockedItemsFile();
                    }
                    break;
                // Temporary unlocks stay in memory only. An entity already unlocked permanently
                // still receives a separate temporary entry.
                case UnlockTypes.Temporarily:
                    _temporarilyUnlockedItems.TryAdd(unlockData);
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Unknown '{nameof(MessengerEventUnlockEntity)}' = '{args.Type}'");
            }

            if (Items.TryGetValue(args.EntityId, out BaseInventoryEntityDefinition item))
            {
                ShowUnlockPopup(args.EntityId, args.Type);
                OnItemUnlocked?.Invoke(item);
                AnalyticsService.Instance.RecordEvent(new AnalyticsItemUnlockedEvent
                {
                    EntityId = args.EntityId
                });
            }
            else
            {
                Debug.LogError("Unable to find BaseEntity '" + args.EntityId + "' in Inventory to invoke OnItemUnlocked");
            }
        }

        private void ShowUnlockPopup(string entityId, UnlockTypes unlockType)
        {
            BaseInventoryEntityDefinition baseInventoryEntityDefinition = Items[entityId];
            
            if (unlockType == UnlockTypes.Permanent)
            {
                // Smart.Format inserts the item name into the localized template; for example, a
                // template "{0} unlocked" becomes "Rocket unlocked" for an item named Rocket.
                UINotificationManager.Instance.ShowNotification(_itemUnlockedTitleText, Smart.Format(_itemUnlockedPermanentlyText, baseInventoryEntityDefinition.ItemName));
            }
            else
            {
                // Any type other than Permanent uses the temporary wording; UnlockEntityId has
                // already thrown for unknown types before reaching this point.
                UINotificationManager.Instance.ShowNotification(_itemUnlockedTitleText, Smart.Format(_itemUnlockedTemporarilyText, baseInventoryEntityDefinition.ItemName));
            }
        }

        public LockedEntityDefinition GetLockedEntityDefinition(string entityId)
        {
            return _entityDefinitionRepository.GetLockedEntityDefinition(entityId);
        }

        /// <summary>
        /// True if the Id is in either set, so a temporary unlock counts only for the lifetime of
        /// this manager instance.
        /// </summary>
        public bool IsUnlockedByPlayer(string entityId)
        {
            return _permanentUnlockedItems.IsUnlocked(entityId) || _temporarilyUnlockedItems.IsUnlocked(entityId);
        }
        
        private void SavePermanentUnlockedItemsFile()
        {
            // Writes the whole permanent record, including every earlier entry, not just the
            // newest unlock.
            _persistenceService.SaveToFile(_permanentUnlockedItems, _unlockedItemDataFilePath);
        }
    }
}
