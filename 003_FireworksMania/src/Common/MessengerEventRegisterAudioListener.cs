/*
 * Immutable payload wrapping one Unity AudioListener reference, fixed at construction and
 * read-only afterwards.
 */
using UnityEngine;

namespace FireworksMania.Common
{
    internal class MessengerEventRegisterAudioListener
    {
        public MessengerEventRegisterAudioListener(AudioListener audioListener)
        {
            AudioListener = audioListener;
        }

        public AudioListener AudioListener { get;  }
    }
}
