/*
 * Immutable payload carrying one SharedGameHostConfig reference, assigned in the constructor and
 * exposed read-only.
 */
namespace FireworksMania.Common
{
    internal class MessengerEventSharedGameHostConfigChanged
    {
        public SharedGameHostConfig SharedHostConfig { get; }

        public MessengerEventSharedGameHostConfigChanged(SharedGameHostConfig sharedHostConfig)
        {
            SharedHostConfig = sharedHostConfig;
        }
    }
}
