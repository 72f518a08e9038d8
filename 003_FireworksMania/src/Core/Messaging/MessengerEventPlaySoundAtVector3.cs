using UnityEngine;

namespace FireworksMania.Core.Messaging
{
    /// <summary>
    /// Plays a sound group at a world position, optionally delayed by the time sound needs to
    /// travel to the listener.
    /// </summary>
    public class MessengerEventPlaySoundAtVector3
    {
        public MessengerEventPlaySoundAtVector3(string soundGroupName, Vector3 sourcePosition, bool delayBasedOnDistanceToListener = true, bool followTargetTransform = false)
        {
            SoundGroupName = soundGroupName;
            SourcePosition = sourcePosition;
            DelayBasedOnDistanceToListener = delayBasedOnDistanceToListener;
            FollowTargetTransform = followTargetTransform;
        }

        public string SoundGroupName { get; }
        public Vector3 SourcePosition { get; }
        public bool DelayBasedOnDistanceToListener { get; }
        public bool FollowTargetTransform { get; }
    }
}
