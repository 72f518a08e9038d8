using UnityEngine;

namespace FireworksMania.Core.Definitions.EntityDefinitions
{
    /// <summary>
    /// A firework calibre in inches, used to filter the inventory.
    /// </summary>
    [CreateAssetMenu(fileName = "New Entity Diameter Definition", menuName = "Fireworks Mania/Entity Diameter Definition")]
    public class EntityDiameterDefinition : ScriptableObject
    {
        [SerializeField] private string _id;
        [SerializeField] private float _diameter;

        public string Id => _id;
        public float Diameter => _diameter;
    }
}
