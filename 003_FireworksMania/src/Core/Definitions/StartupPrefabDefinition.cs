using UnityEngine;

namespace FireworksMania.Core.Definitions
{
    /// <summary>
    /// A prefab that a mod wants instantiated when a map starts, lowest SortOrder first.
    /// </summary>
    [CreateAssetMenu(fileName = "New Startup Prefab Definition", menuName = "Fireworks Mania/Startup Prefab Definition")]
    public class StartupPrefabDefinition : ScriptableObject
    {
        [SerializeField] private GameObject _prefabGameObject;
        [SerializeField] private int _sortOrder;

        public GameObject PrefabGameObject => _prefabGameObject;
        public int SortOrder => _sortOrder;
    }
}
