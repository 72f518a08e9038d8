/*
 * Setup hands in the rigidbody, then TurnOn starts the effect and sound and arms a countdown. Each
 * FixedUpdate pushes the body and counts down until TurnOff clears the thrusting flag and stops
 * the effect.
 */
using FireworksMania.Core.Attributes;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using UnityEngine;

namespace FireworksMania.Core.Behaviors.Fireworks.Parts
{
    /// <summary>
    /// Once turned on, pushes its rigidbody along the thruster's up axis every physics step until
    /// the thrust time has run out.
    /// </summary>
    public class Thruster : MonoBehaviour
    {
        [SerializeField] private float _thrustForce = 20f;
        [SerializeField] private float _thrustTime = 2f;
        [SerializeField] private ParticleSystem _thrustEffect;
        [SerializeField, GameSound] private string _thrustSound;

        private Rigidbody _rigidbody;
        private float _remainingThrustTime;

        public bool IsThrusting { get; private set; }

        /// <summary>
        /// Must be called before TurnOn, since FixedUpdate uses this rigidbody without a null
        /// check.
        /// </summary>
        public void Setup(Rigidbody rigidbody)
        {
            _rigidbody = rigidbody;
        }

        public void TurnOn()
        {
            // Calling TurnOn again restarts the full thrust time.
            _remainingThrustTime = _thrustTime;
            IsThrusting = true;

            if (_thrustEffect.OrNull() != null)
            {
                _thrustEffect.Play();
            }

            Messenger.Broadcast(new MessengerEventPlaySound(_thrustSound, transform, true, true));
        }

        private void FixedUpdate()
        {
            if (!IsThrusting)
            {
                return;
            }

            _rigidbody.AddForce(transform.up * _thrustForce, ForceMode.Force);

            // Inside FixedUpdate, Time.deltaTime is the fixed step; e.g. 2 s at 0.02 s per step
            // gives about 100 pushes.
            _remainingThrustTime -= Time.deltaTime;
            if (_remainingThrustTime <= 0f)
            {
                TurnOff();
            }
        }

        private void TurnOff()
        {
            IsThrusting = false;

            if (_thrustEffect.OrNull() != null)
            {
                _thrustEffect.Stop();
            }
        }
    }
}
