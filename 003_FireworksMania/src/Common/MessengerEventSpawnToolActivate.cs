using FireworksMania.Core.Definitions.EntityDefinitions;

namespace FireworksMania.Common
{
    /// <summary>
    /// Represents an entity to attempt to spawn through the spawn tool
    /// </summary>
    internal class MessengerEventSpawnToolActivate
    {
        /// <summary>
        /// Item is set only here, since its setter is private. The definition is stored as given.
        /// </summary>
        public MessengerEventSpawnToolActivate(BaseEntityDefinition itemToSpawn)
        {
            Item = itemToSpawn;
        }
        public BaseEntityDefinition Item { get; private set; }
    }
}
