/*
 * Event type with no data; its arrival alone is the signal.
 */
namespace FireworksMania.Common
{
    internal class MessengerEventConnectedPlayersRefreshed
    {
        internal MessengerEventConnectedPlayersRefreshed()
        {
        }
    }
}
