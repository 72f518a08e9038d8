using UnityEngine;

namespace FireworksMania.Core.Definitions.EntityDefinitions
{
    /// <summary>
    /// Something that can be spawned into the world: a unique id and the prefab to instantiate.
    /// </summary>
    public abstract class BaseEntityDefinition : ScriptableObject
    {
        [SerializeField] private string _id;
        [SerializeField] private GameObject _prefabGameObject;

        public string Id => _id;
        public GameObject PrefabGameObject => _prefabGameObject;
    }
}
