using UnityEngine;

namespace FireworksMania.Core.Messaging
{
    /// <summary>
    /// Shakes cameras within EffectRange of EffectPosition, more the closer they are.
    /// </summary>
    public class MessengerEventApplyShakeEffect
    {
        public MessengerEventApplyShakeEffect(Vector3 effectPosition, float effectRange)
        {
            EffectPosition = effectPosition;
            EffectRange = effectRange;
        }

        public Vector3 EffectPosition { get; }
        public float EffectRange { get; }
    }
}
