using FireworksMania.Core.Attributes;
using FireworksMania.Core.Messaging;
using UnityEngine;

namespace FireworksMania.Core.Behaviors
{
    /// <summary>
    /// Plays the object's impact sound where it is.
    /// </summary>
    public class PlaySoundOnImpactBehavior : MonoBehaviour
    {
        [SerializeField, GameSound] private string _impactSound;

        public void PlaySingleImpactSound()
        {
            Messenger.Broadcast(new MessengerEventPlaySoundAtVector3(_impactSound, transform.position));
        }
    }
}
