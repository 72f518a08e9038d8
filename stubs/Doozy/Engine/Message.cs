// Stand-in for Doozy UI v3's message bus (Doozy.Engine.Message, GameEventMessage): SendEvent calls every listener registered for that event name, at once.
using System;
using System.Collections.Generic;

namespace Doozy.Engine
{
    public class Message
    {
        private static readonly Dictionary<(Type, string), Delegate> _listeners = new Dictionary<(Type, string), Delegate>();

        public static void AddListener<T>(string eventName, Action<T> callback) where T : Message
        {
            var key = (typeof(T), eventName);
            _listeners[key] = Delegate.Combine(_listeners.GetValueOrDefault(key), callback);
        }

        public static void RemoveListener<T>(string eventName, Action<T> callback) where T : Message
        {
            var key = (typeof(T), eventName);
            _listeners[key] = Delegate.Remove(_listeners.GetValueOrDefault(key), callback);
        }

        public static void Send<T>(string eventName, T message) where T : Message
        {
            (_listeners.GetValueOrDefault((typeof(T), eventName)) as Action<T>)?.Invoke(message);
        }
    }

    public class GameEventMessage : Message
    {
        public string EventName;

        public GameEventMessage(string eventName)
        {
            EventName = eventName;
        }

        public static void SendEvent(string eventName)
        {
            Send(eventName, new GameEventMessage(eventName));
        }
    }
}
