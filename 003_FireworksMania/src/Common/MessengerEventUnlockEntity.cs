using FireworksMania.Interactions;

namespace FireworksMania.Common
{
    /// <summary>
    /// Used to unlock an entity via the inventory system
    /// </summary>
    internal class MessengerEventUnlockEntity
    {
        /// <summary>
        /// Both values are set only here, since the properties have getters only.
        /// </summary>
        public MessengerEventUnlockEntity(string entityId, UnlockTypes type)
        {
            EntityId = entityId;
            Type = type;
        }
        public UnlockTypes Type { get;  }
        public string EntityId { get;  }
    }
}
