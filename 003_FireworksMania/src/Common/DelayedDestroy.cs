/*
 * On the server, destroys its GameObject after Delay seconds, either at once or after a short
 * shake-and-shrink tween. Other peers do nothing here.
 */
using DG.Tweening;
using System.Collections;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Common
{
    public class DelayedDestroy : MonoBehaviour
    {
        [Tooltip("Miliseconds to destroy")]
        public float Delay = 3;
        public bool Animate;

        void Start()
        {
            if (!NetworkManager.Singleton.IsServer)
            {
                return;
            }

            if (Animate)
            {
                // Delay goes directly to Invoke and Destroy, and both of those take seconds.
                Invoke(nameof(StartDestroyAnimated), Delay);
            }
            else
            {
                Destroy(gameObject, Delay);
            }
        }

        void StartDestroyAnimated()
        {
            StartCoroutine(DestroyAnimated());
        }

        IEnumerator DestroyAnimated()
        {
            // The object shakes in scale for 0.3 s, then shrinks to zero over a random 0.1 to 0.2
            // s, and is only then destroyed.
            yield return transform.DOShakeScale(0.3f, 0.5f, 5, 50f, true, ShakeRandomnessMode.Full).WaitForCompletion();
            yield return transform.DOScale(0.0f, Random.Range(0.1f, 0.2f)).WaitForCompletion();
            Destroy(gameObject);
        }
    }
}
