/*
 * Announces its AudioListener through Messenger on Start and broadcasts null on destroy to clear
 * it. The clearing is skipped when the component is disabled or its object is inactive.
 */
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using FireworksMania.Input;
using UnityEngine;

namespace FireworksMania.Common
{
    public class RegisterActiveAudioListener : MonoBehaviour
    {
        [Tooltip("Registers this AudioListener as the active one with the game.")]
        [SerializeField] private AudioListener _audioListener;
        
        private void Start()
        {
            Preconditions.CheckNotNull(_audioListener, "AudioListener not set on RegisterActiveAudioListener which makes the component kind of useless, so please look into it", this);
            
            Messenger.Broadcast(new MessengerEventRegisterAudioListener(_audioListener));
        }

        private void OnDestroy()
        {
            // Only an enabled component on an active object clears the registration, so destroying
            // an inactive listener leaves the current one in place.
            if (enabled && gameObject.activeSelf)
            {
                Messenger.Broadcast(new MessengerEventRegisterAudioListener(null));
            }
        }
    }
}
