/*
 * Looks up a spawnable entity's definition by its string id.
 */
using FireworksMania.Core.Definitions.EntityDefinitions;

namespace FireworksMania.Core
{
    public interface IEntityDefinitionDatabase
    {
        BaseEntityDefinition GetEntityDefinition(string entityDefinitionId);
    }
}
