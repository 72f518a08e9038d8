using UnityEngine;

namespace FireworksMania.Core.Definitions.EntityDefinitions
{
    /// <summary>
    /// An entity the player picks from the inventory, shown by name and icon under its type's tab.
    /// </summary>
    public abstract class BaseInventoryEntityDefinition : BaseEntityDefinition
    {
        [SerializeField] private string _itemName;
        [SerializeField] private Sprite _icon;
        [SerializeField] private EntityDefinitionType _entityDefinitionType;

        public string ItemName => _itemName;
        public Sprite Icon => _icon;
        public EntityDefinitionType EntityDefinitionType => _entityDefinitionType;
    }
}
