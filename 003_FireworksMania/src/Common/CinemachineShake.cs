/*
 * Shakes a Cinemachine camera in response to broadcast shake messages by driving the amplitude of
 * its Perlin noise stage. Each message within range adds stress scaled by closeness, and stress is
 * capped at 1. It decays every frame and sets the noise amplitude to ten times its value. When
 * stress reaches zero, the original amplitude is restored and the component disables itself until
 * the next shake.
 */
using FireworksMania.Core.Behaviors;
using FireworksMania.Core.Messaging;
using Unity.Cinemachine;
using UnityEngine;

namespace FireworksMania.Common
{
    [RequireComponent(typeof(CinemachineCamera))]
    public class CinemachineShake : MonoBehaviour, IShakeable
    {
        public Vector3 Position => transform.position;

        /// <summary>
        /// At 2 per second, a full stress of 1 dies out in half a second.
        /// </summary>
        private float _recoverySpeed = 2f;

        private CinemachineCamera _cinemachineCam;
        private CinemachineBasicMultiChannelPerlin _cinemachineBasicMultiCHannelPerlin;

        private float _stress;
        private float _originalAmplitudeGain;  // Store original amplitude

        private void Awake()
        {
            _cinemachineCam = GetComponent<CinemachineCamera>();
            if (_cinemachineCam == null)
            {
                Debug.LogError("Missing _cinemachineCam on CinemachineShake", this);
                enabled = false;
            }

            // Cache the Cinemachine component for shaking
            _cinemachineBasicMultiCHannelPerlin =
                _cinemachineCam.GetCinemachineComponent(CinemachineCore.Stage.Noise) as CinemachineBasicMultiChannelPerlin;

            _originalAmplitudeGain = _cinemachineBasicMultiCHannelPerlin.AmplitudeGain;  // Cache the original amplitude gain

            Messenger.AddListener<MessengerEventApplyShakeEffect>(OnApplyShakeEffect);
        }

        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventApplyShakeEffect>(OnApplyShakeEffect);
        }

        private void OnApplyShakeEffect(MessengerEventApplyShakeEffect arg)
        {
            var distanceToExplosion = Vector3.Distance(transform.position, arg.EffectPosition);

            // Example: range 20 and distance 5 give a factor of 0.75, adding 0.75 stress; at or
            // beyond the range nothing is added.
            if (distanceToExplosion < arg.EffectRange)
            {
                // Calculate how much shake to induce based on proximity to the explosion
                var distanceFactor = 1.0f - (distanceToExplosion / arg.EffectRange);
                var calculatedShakeAmount = Mathf.Pow(distanceFactor, 1.0f); // Power 1 for a linear falloff, can be tweaked

                InduceStress(calculatedShakeAmount);
            }
        }

        private void Update()
        {
            if (_stress > 0)
            {
                _stress = Mathf.Clamp01(_stress - _recoverySpeed * Time.deltaTime);
                // Example: stress 0.5 gives an amplitude gain of 5, which replaces the original
                // gain until stress hits zero.
                _cinemachineBasicMultiCHannelPerlin.AmplitudeGain = _stress * 10;
            }
            else
            {
                _stress = 0;
                _cinemachineBasicMultiCHannelPerlin.AmplitudeGain = _originalAmplitudeGain;  // Reset to original amplitude
                // Disabling stops Update from running while idle; InduceStress enables it again.
                enabled = false;
            }
        }

        public void InduceStress(float stress)
        {
            _stress = Mathf.Clamp01(_stress + stress);
            enabled = true;
        }
    }
}
