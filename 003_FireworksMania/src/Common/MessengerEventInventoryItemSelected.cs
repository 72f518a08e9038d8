using FireworksMania.Core.Definitions.EntityDefinitions;
using QFSW.QC;

namespace FireworksMania.Common
{
    /// <summary>
    /// Represents an entity to attempt to spawn through the spawn tool
    /// </summary>
    internal class MessengerEventInventoryItemSelected
    {
        /// <summary>
        /// Item is set only here and holds the selected definition exactly as passed in.
        /// </summary>
        public MessengerEventInventoryItemSelected(BaseInventoryEntityDefinition itemToSpawn)
        {
            Item = itemToSpawn;
        }
        public BaseInventoryEntityDefinition Item { get; private set; }
    }
}
