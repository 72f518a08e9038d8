/*
 * Asset that groups entity definitions and a list of locked entity ids, each with a flag saying
 * whether it still shows in the inventory while locked. Both lists are exposed to other code only
 * as read-only sequences.
 */
using System.Collections.Generic;
using FireworksMania.Core.Definitions.EntityDefinitions;
using UnityEngine;

namespace FireworksMania.ScriptableObjects.EntityDefinitions
{
    [System.Serializable]
    public class LockedEntityDefinition
    {
        [SerializeField] private string _entityId;
        [SerializeField] private bool _showInInventoryWhenLocked;

        public string EntityId => _entityId;
        public bool ShowInInventoryWhenLocked => _showInInventoryWhenLocked;
    }

    [CreateAssetMenu(fileName = "New Entity Definition Collection", menuName = "Fireworks Mania/Entity Definition Collection")]
    public class EntityDefinitionCollection : ScriptableObject
    {
        [SerializeField] List<LockedEntityDefinition> _lockedEntities;
        [SerializeField] List<BaseEntityDefinition> _entities;

        /// <summary>
        /// Returns the serialized list itself rather than a copy, so readers see the asset's
        /// current contents.
        /// </summary>
        public IEnumerable<LockedEntityDefinition> LockedEntityDefinitions => _lockedEntities;

        public IEnumerable<BaseEntityDefinition> EntityDefinitions => _entities;
    }
}
