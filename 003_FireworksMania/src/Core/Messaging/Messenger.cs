using System;
using System.Collections.Generic;
using System.Linq;

namespace FireworksMania.Core.Messaging
{
    /// <summary>
    /// Typed event bus. Listeners are kept per exact message type and called in the order they
    /// were added. Broadcast runs on the caller's thread (the main thread) and calls the handlers
    /// registered when it starts, so a handler may add or remove listeners while it runs.
    /// Cleanup drops the listeners of every type that is not marked as permanent.
    /// </summary>
    public static class Messenger
    {
        private static readonly Dictionary<Type, Delegate> _eventTable = new Dictionary<Type, Delegate>();
        private static readonly HashSet<Type> _permanentMessageTypes = new HashSet<Type>();

        public static void MarkAsPermanent<T>()
        {
            _permanentMessageTypes.Add(typeof(T));
        }

        public static void AddListener<T>(Action<T> handler)
        {
            _eventTable.TryGetValue(typeof(T), out var existingHandlers);
            _eventTable[typeof(T)] = Delegate.Combine(existingHandlers, handler);
        }

        /// <summary>
        /// Removing a handler that is not registered does nothing.
        /// </summary>
        public static void RemoveListener<T>(Action<T> handler)
        {
            if (!_eventTable.TryGetValue(typeof(T), out var existingHandlers))
            {
                return;
            }

            var remainingHandlers = Delegate.Remove(existingHandlers, handler);
            if (remainingHandlers == null)
            {
                _eventTable.Remove(typeof(T));
            }
            else
            {
                _eventTable[typeof(T)] = remainingHandlers;
            }
        }

        /// <summary>
        /// Reaches the listeners of exactly T; a message nobody listens to is dropped.
        /// </summary>
        public static void Broadcast<T>(T message)
        {
            if (_eventTable.TryGetValue(typeof(T), out var handlers))
            {
                ((Action<T>)handlers).Invoke(message);
            }
        }

        /// <summary>
        /// Called on scene switches: listeners of non-permanent types belong to objects of the old
        /// scene and are dropped, permanent ones belong to managers that live on.
        /// </summary>
        public static void Cleanup()
        {
            foreach (var messageType in _eventTable.Keys.ToList())
            {
                if (!_permanentMessageTypes.Contains(messageType))
                {
                    _eventTable.Remove(messageType);
                }
            }
        }
    }
}
