/*
 * Puts out the fire on the same object a set number of seconds after Start, 30 by default, and
 * destroys or despawns it once the particles have died.
 */
using FireworksMania.Core.Utilities;
using UnityEngine;

namespace FireworksMania.Props
{
    [RequireComponent(typeof(FireBehavior))]
    public class FireTimeoutBehavior : MonoBehaviour
    {
        [SerializeField]
        private float _timeOutInSeconds = 30f;

        private FireBehavior _fireBehavior;

        private void Start()
        {
            _fireBehavior = GetComponent<FireBehavior>();
            Invoke("ExtinguishFire", _timeOutInSeconds);
        }

        private void ExtinguishFire()
        {
            _fireBehavior.ExtinguishFire(true);
        }
    }
}
