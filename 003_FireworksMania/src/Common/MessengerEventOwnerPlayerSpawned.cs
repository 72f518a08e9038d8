/*
 * Payload that Player.OnNetworkSpawn broadcasts, carrying that Player, when the owning client's
 * player spawns.
 */
namespace FireworksMania.Common
{
    internal class MessengerEventOwnerPlayerSpawned
    {
        public MessengerEventOwnerPlayerSpawned(Player player)
        {
            Player = player;
        }
        
        public Player Player { get; }
    }
}
