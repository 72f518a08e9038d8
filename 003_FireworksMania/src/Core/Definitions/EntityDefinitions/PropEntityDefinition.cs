using UnityEngine;

namespace FireworksMania.Core.Definitions.EntityDefinitions
{
    /// <summary>
    /// A non-firework inventory object; players' props count against their own spawn limit.
    /// </summary>
    [CreateAssetMenu(fileName = "New Prop Entity Definition", menuName = "Fireworks Mania/Prop Entity Definition")]
    public class PropEntityDefinition : BaseInventoryEntityDefinition
    {
    }
}
