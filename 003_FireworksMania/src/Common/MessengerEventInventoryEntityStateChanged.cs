/*
 * Immutable payload pairing an entity id with a locked flag, both fixed by the constructor.
 */
namespace FireworksMania.Common
{
    internal class MessengerEventInventoryEntityStateChanged
    {
        public MessengerEventInventoryEntityStateChanged(string entityId, bool isLocked)
        {
            EntityId = entityId;
            IsLocked = isLocked;
        }
        
        public string EntityId { get;  }
        public bool IsLocked { get;  }
    }
}
