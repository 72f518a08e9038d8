using UnityEngine;

namespace FireworksMania.Core.Messaging
{
    /// <summary>
    /// Plays a sound group at a transform, optionally following it, optionally delayed by the
    /// time sound needs to travel to the listener.
    /// </summary>
    public class MessengerEventPlaySound
    {
        public MessengerEventPlaySound(string soundGroupName, Transform sourceTransform, bool delayBasedOnDistanceToListener = true, bool followTransform = false)
        {
            SoundGroupName = soundGroupName;
            SourceTransform = sourceTransform;
            DelayBasedOnDistanceToListener = delayBasedOnDistanceToListener;
            FollowTransform = followTransform;
        }

        public string SoundGroupName { get; }
        public Transform SourceTransform { get; }
        public bool DelayBasedOnDistanceToListener { get; }
        public bool FollowTransform { get; }
    }
}
