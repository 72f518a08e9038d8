/*
 * Entity definition asset type with no members beyond BaseEntityDefinition, created from the asset
 * menu.
 */
using FireworksMania.Core.Definitions.EntityDefinitions;
using UnityEngine;

namespace FireworksMania.ScriptableObjects.EntityDefinitions
{
    [CreateAssetMenu(fileName = "New Raw Prefab Entity Definition", menuName = "Fireworks Mania/Raw Prefab Entity Definition")]
    public class RawPrefabEntityDefinition : BaseEntityDefinition
    {
    }
}
