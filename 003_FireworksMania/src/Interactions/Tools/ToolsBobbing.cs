/*
 * Sways this tool's local position to follow the player's movement speed. Each LateUpdate
 * estimates speed from the player's position change, normalises it against 8 units per second,
 * smooths it, and scales a horizontal sine and a double-frequency vertical sine added to the
 * resting position captured in Start.
 */
using UnityEngine;

namespace FireworksMania.Interactions.Tools
{
    public class ToolsBobbing : MonoBehaviour
    {
        [SerializeField] private Transform _playerTransform;
        private float _maxSpeedOnGround = 4f; // Cached data, only for calculation purpose
        private float _sprintSpeedModifier = 2f; // Cached data, only for calculation purpose
        private float _toolBobFactor;
        /// <summary>
        /// Starts at Vector3.zero, so the first estimate is measured from the origin; Clamp01 caps
        /// it at 1 and the Lerp smooths it.
        /// </summary>
        private Vector3 _lastCharacterPosition;
        private Vector3 _toolBobLocalPosition;

        private Vector3 _toolMainLocalPosition;

        public float bobFrequency = 10f;

        public float bobSharpness = 10f;

        public float defaultBobAmount = 0.05f;

        public float aimingBobAmount = 0.02f;

        private void Start()
        {
            if (_playerTransform == null)
            {
                Debug.LogError($"Missing Player transform", this);
                enabled = false;
                return;
            }

            _toolMainLocalPosition = transform.localPosition;
        }

        private void LateUpdate()
        {
            UpdateToolBobbing();
        }

        private void UpdateToolBobbing()
        {
            // Skipping zero-delta frames avoids dividing by zero while time is paused.
            if (Time.deltaTime > 0f)
            {
                var characterVelocity = (_playerTransform.position - _lastCharacterPosition) / Time.deltaTime;

                // calculate a smoothed bob amount factor
                var characterMovementFactor = 0f;

                // Normalised against max ground speed times sprint modifier, 4 × 2 = 8; walking at
                // 4 units per second gives 0.5.
                characterMovementFactor = Mathf.Clamp01(characterVelocity.magnitude / (_maxSpeedOnGround * _sprintSpeedModifier));

                // With sharpness 10 at 60 fps, t is about 0.17, so the factor closes about a sixth
                // of the gap each frame.
                _toolBobFactor = Mathf.Lerp(_toolBobFactor, characterMovementFactor, bobSharpness * Time.deltaTime);

                // Calculate vertical and horizontal offsets
                var bobAmount = defaultBobAmount;
                var frequency = bobFrequency;
                var hBobValue = Mathf.Sin(Time.time * frequency) * bobAmount * _toolBobFactor;
                // Shifted into 0..1 before scaling, so with the defaults the vertical offset stays
                // between 0 and 0.05 at full speed and runs at twice the horizontal frequency.
                var vBobValue = (Mathf.Sin(Time.time * frequency * 2f) * 0.5f + 0.5f) * bobAmount * _toolBobFactor;

                // Apply the offsets to position
                _toolBobLocalPosition.x = hBobValue;
                _toolBobLocalPosition.y = Mathf.Abs(vBobValue);

                transform.localPosition = _toolMainLocalPosition + _toolBobLocalPosition;

                // Set the current position as the last position for the next iteration
                _lastCharacterPosition = _playerTransform.position;
            }
        }
    }
}
