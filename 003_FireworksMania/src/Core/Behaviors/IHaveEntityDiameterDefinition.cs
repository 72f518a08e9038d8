/*
 * Exposes the EntityDiameterDefinition, a calibre in inches, of an object.
 */
using FireworksMania.Core.Definitions.EntityDefinitions;

namespace FireworksMania.Core.Behaviors
{
    public interface IHaveEntityDiameterDefinition
    {
        EntityDiameterDefinition DiameterDefinition { get; }
    }
}
