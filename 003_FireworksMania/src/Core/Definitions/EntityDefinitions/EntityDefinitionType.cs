using UnityEngine;

namespace FireworksMania.Core.Definitions.EntityDefinitions
{
    /// <summary>
    /// An inventory category; its Id selects the inventory tab an item is listed under.
    /// </summary>
    [CreateAssetMenu(fileName = "New Entity Definition Type", menuName = "Fireworks Mania/Entity Definition Type")]
    public class EntityDefinitionType : ScriptableObject
    {
        [SerializeField] private string _id;

        public string Id => _id;
    }
}
