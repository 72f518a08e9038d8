/*
 * Inventory definition for fireworks, creatable from the asset menu, adding nothing to its base.
 */
using UnityEngine;

namespace FireworksMania.Core.Definitions.EntityDefinitions
{
    [CreateAssetMenu(fileName = "New Firework Entity Definition", menuName = "Fireworks Mania/Firework Entity Definition")]
    public class FireworkEntityDefinition : BaseInventoryEntityDefinition
    {
    }
}
