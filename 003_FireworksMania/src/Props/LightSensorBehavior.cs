/*
 * Shows a set of light objects while colliders keep entering this object's trigger and hides them
 * again once a timeout passes with no new entry. A sound is broadcast through the Messenger at
 * each switch. OnTriggerEnter restarts the countdown, and Update runs it down in milliseconds and
 * switches the lights off when it reaches zero.
 */
using FireworksMania.Core.Messaging;
using UnityEngine;

namespace FireworksMania.Props
{
    public class LightSensorBehavior : MonoBehaviour
    {
        [SerializeField] private float _timeOutInMilliseconds = 15000f;
        
        [SerializeField, DarkTonic.MasterAudio.SoundGroup] private string _turnOnSound;
        [SerializeField, DarkTonic.MasterAudio.SoundGroup] private string _turnOffSound;
        [SerializeField] private GameObject[] _lights;

        private float _currentTimeToTurnOff;
        private bool _isLightTurnedOn;

        private void Start()
        {
            if (_lights == null
                || _lights.Length == 0)
            {
                // Only logs; Start carries on to SetLightState.
                Debug.LogError("Missing lights", this);
            }
            
            SetLightState(false);
        }

        private void Update()
        {
            if (_currentTimeToTurnOff > 0)
            {
                // Time.deltaTime is in seconds, hence the ×1000: at 60 fps about 16.7 ms go per
                // frame. The clamp stops it at 0, so the else branch switches off on the following
                // frame.
                _currentTimeToTurnOff = Mathf.Clamp(_currentTimeToTurnOff - Time.deltaTime * 1000f, 0f, _timeOutInMilliseconds);
            }
            else if (_isLightTurnedOn)
            {
                TurnOffLights();
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!_isLightTurnedOn)
            {
                TurnOnLights();
            }

            // Every entry resets the full timeout, even while already lit, so the lights stay on
            // as long as entries keep coming within 15000 ms by default.
            _currentTimeToTurnOff = _timeOutInMilliseconds;
        }

        private void TurnOffLights()
        {
            Messenger.Broadcast(new MessengerEventPlaySoundAtVector3(_turnOffSound, transform.position));
            SetLightState(false);
        }

        private void TurnOnLights()
        {
            Messenger.Broadcast(new MessengerEventPlaySoundAtVector3(_turnOnSound, transform.position));
            SetLightState(true);
        }

        private void SetLightState(bool turnedOn)
        {
            foreach (var lightObject in _lights)
            {
                lightObject.SetActive(turnedOn);
            }
            
            _isLightTurnedOn = turnedOn;
        }
    }
}
