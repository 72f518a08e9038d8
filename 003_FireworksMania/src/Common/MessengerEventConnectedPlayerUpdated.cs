/*
 * Immutable payload pairing a connected player's data with whether that player was Added or
 * Removed, both fixed when constructed.
 */
using FireworksMania.GameServices.Multiplayer;

namespace FireworksMania.Common
{
    internal class MessengerEventConnectedPlayerUpdated
    {
        internal enum UpdateTypes
        {
            Added,
            Removed
        }

        internal MessengerEventConnectedPlayerUpdated(ConnectedPlayerData playerData, UpdateTypes updateType)
        {
            PlayerData = playerData;
            UpdateType = updateType;
        }

        public ConnectedPlayerData PlayerData { get; }
        public UpdateTypes UpdateType { get; }
    }
}
