/*
 * Wraps one multicast Action so listeners can join through the methods or through the + and -
 * operators, which change the same instance and return it. Invoke calls the listeners in the order
 * they were added and does nothing when none are left.
 */
using System;

namespace FireworksMania.Input
{
    /// <summary>
    /// An input event that listeners join either with += / -= or with AddListener / RemoveListener.
    /// </summary>
    public class InputEvent
    {
        private Action _listeners;

        public void AddListener(Action listener)
        {
            _listeners += listener;
        }

        public void RemoveListener(Action listener)
        {
            _listeners -= listener;
        }

        public void Invoke()
        {
            _listeners?.Invoke();
        }

        public static InputEvent operator +(InputEvent inputEvent, Action listener)
        {
            inputEvent.AddListener(listener);
            return inputEvent;
        }

        public static InputEvent operator -(InputEvent inputEvent, Action listener)
        {
            inputEvent.RemoveListener(listener);
            return inputEvent;
        }
    }
}
