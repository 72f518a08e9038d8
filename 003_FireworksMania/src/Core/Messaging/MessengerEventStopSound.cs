using UnityEngine;

namespace FireworksMania.Core.Messaging
{
    /// <summary>
    /// Stops a sound group playing on a transform.
    /// </summary>
    public class MessengerEventStopSound
    {
        public MessengerEventStopSound(string soundGroupName, Transform sourceTransform)
        {
            SoundGroupName = soundGroupName;
            SourceTransform = sourceTransform;
        }

        public string SoundGroupName { get; }
        public Transform SourceTransform { get; }
    }
}
