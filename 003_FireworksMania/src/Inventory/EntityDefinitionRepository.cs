/*
 * Holds the entity definitions the game knows about, keyed by Id. Awake seeds it from a serialized
 * EntityDefinitionCollection, together with a separate Id-keyed table of locked-entity definitions
 * from the same collection. Later additions go through AddEntityDefinition, which skips nulls and
 * duplicate Ids, rebuilds the list snapshot exposed by EntityDefinitionList and raises OnAdded so
 * listeners such as the inventory can pick up the new definition. Lookups return null for an
 * unknown Id, and only the general lookup logs a warning.
 */
using FireworksMania.Core;
using FireworksMania.Core.Definitions;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Utilities;
using FireworksMania.ScriptableObjects.EntityDefinitions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FireworksMania.Inventory
{
    public class EntityDefinitionRepository : MonoBehaviour, IEntityDefinitionDatabase
    {
        [SerializeField]
        private EntityDefinitionCollection _defaultEntityDefinitionCollection;

        private Dictionary<string, BaseEntityDefinition> _internalEntityDictionary;
        /// <summary>
        /// Returns a list snapshot that is rebuilt on each add, so an enumeration obtained earlier
        /// neither sees later additions nor is invalidated by them.
        /// </summary>
        public IEnumerable<BaseEntityDefinition> EntityDefinitionList => _internalEntityList;
        public IReadOnlyDictionary<string, BaseEntityDefinition> EntityDefinitionDictionary => _internalEntityDictionary;
        private IEnumerable<BaseEntityDefinition> _internalEntityList;
        
        public event Action<BaseEntityDefinition> OnAdded;
        
        private Dictionary<string, LockedEntityDefinition> _internalLockedEntityDictionary;
        private IEnumerable<LockedEntityDefinition> _internalLockedEntityList;

        private void Awake()
        {
            Preconditions.CheckNotNull(_defaultEntityDefinitionCollection, this);

            Initialize();
        }

        private void Initialize()
        {
            // ToDictionary throws if two definitions in the collection share an Id, so the
            // collection must hold unique Ids; the same applies to EntityId in the locked list
            // below.
            _internalEntityDictionary = _defaultEntityDefinitionCollection.EntityDefinitions.ToDictionary(x => x.Id, d => d);
            _internalEntityList = _internalEntityDictionary.Values.ToList();
            
            _internalLockedEntityDictionary = _defaultEntityDefinitionCollection.LockedEntityDefinitions.ToDictionary(x => x.EntityId, x => x);
            _internalLockedEntityList = _internalLockedEntityDictionary.Values.ToList();
        }
        
        public void AddEntityDefinition(IEnumerable<BaseEntityDefinition> entityDefinitions)
        {
            foreach (BaseEntityDefinition entityDefinition in entityDefinitions)
            {
                AddEntityDefinition(entityDefinition);
            }
        }

        public void AddEntityDefinition(BaseEntityDefinition entityDefinition)
        {
            if (entityDefinition.OrNull() == null)
            {
                Debug.LogError("Unable to add null to EntityDefinitionRepository");
                return;
            }

            // For a duplicate Id the first definition is kept; the new one is dropped with a
            // warning and OnAdded is not raised.
            if (_internalEntityDictionary.ContainsKey(entityDefinition.Id))
            {
                Debug.LogWarning("Unable to add '" + entityDefinition.Id + "' to EntityDefinitionRepository as id already exists");
                return;
            }
            
            _internalEntityDictionary.Add(entityDefinition.Id, entityDefinition);
            _internalEntityList = _internalEntityDictionary.Values.ToList();
            
            // Raised only after both the dictionary and the list have been updated, so handlers
            // that read EntityDefinitionList already see the new entry.
            OnAdded?.Invoke(entityDefinition);
        }

        public BaseEntityDefinition GetEntityDefinition(string entityDefinitionId)
        {
            if (_internalEntityDictionary.TryGetValue(entityDefinitionId, out BaseEntityDefinition entityDefinition))
            {
                return entityDefinition;
            }
            
            Debug.LogWarning("Unable to find BaseEntityDefinition with id '" + entityDefinitionId + "'", this);
            return null;
        }

        public LockedEntityDefinition GetLockedEntityDefinition(string entityId)
        {
            if (_internalLockedEntityDictionary.TryGetValue(entityId, out LockedEntityDefinition lockedEntityDefinition))
            {
                return lockedEntityDefinition;
            }

            // Returns null without any log when the entity has no locked definition, unlike
            // GetEntityDefinition.
            return null;
        }
    }
}
