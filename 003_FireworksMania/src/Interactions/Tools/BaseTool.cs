/*
 * Base for networked tools: Enable and Disable switch the object's active state, IsEnabled reads
 * that state back, and Enable can also play a short scale punch.
 */
using DG.Tweening;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Interactions.Tools
{
    public abstract class BaseTool : NetworkBehaviour
    {
        private readonly Vector3 _equipScaleEffectStrength = new(0.0f, 0.0f, -0.3f);
        private readonly float _equipScaleEffectDuration = 0.1f;

        protected bool AnimateOnEnable { get; set; } = true;

        public virtual void Disable()
        {
            gameObject.SetActive(false);
        }

        public virtual void Enable()
        {
            gameObject.SetActive(true);

            if (AnimateOnEnable)
            {
                PlayEquipAnimation();
            }
        }

        private void PlayEquipAnimation()
        {
            // Completing any running tween first snaps the scale back, so re-equipping mid-punch
            // starts from the resting size.
            transform.DOKill(true);
            transform.DOPunchScale(_equipScaleEffectStrength, _equipScaleEffectDuration, 10, 1);
        }

        public bool IsEnabled
        {
            get => gameObject.activeSelf;
        }
    }
}
