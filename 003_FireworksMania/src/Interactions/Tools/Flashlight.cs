/*
 * Drives a light with an animated switch: TurnOn and TurnOff request a sound, slide the switch
 * along local X over 0.07 seconds and toggle the light's object, whose active state is IsTurnedOn.
 * Intensity follows SettingsManager.FlashlightIntensity as a percentage of 5.2, applied in Start
 * and again on each matching setting change. Disabling the component turns it off without a sound.
 */
using DG.Tweening;
using FireworksMania.Common;
using FireworksMania.Core.Attributes;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using UnityEngine;

namespace FireworksMania.Interactions.Tools
{
	public class Flashlight : MonoBehaviour
	{
		[SerializeField] private Light _light = null;
		
		[SerializeField, GameSound] private string _switchOnSound;
		[SerializeField, GameSound] private string _switchOffSound;
		
		[SerializeField] private Transform _switch = null;

		private readonly float _defaultIntensity = 5.2f;
		
		private float _switchOnLocalPositionX = 0.0058f;
		private Vector3 _switchOffLocalPosition;

		public bool IsTurnedOn => _light.gameObject.activeSelf;
		
		private void Awake()
		{
			Preconditions.CheckNotNull(_light, this);
			Preconditions.CheckNotNull(_switch, this);
			
			_light.gameObject.SetActive(false);

			// The off position is taken from the switch's pose as placed in the scene.
			_switchOffLocalPosition = _switch.localPosition;
		}

		private void Start()
		{
			SettingsManager.Instance.OnSettingChanged += OnSettingChanged;
			
			SetIntensity(SettingsManager.Instance.FlashlightIntensity);
		}

		private void OnDestroy()
		{
			if (SettingsManager.Instance != null)
			{
				SettingsManager.Instance.OnSettingChanged -= OnSettingChanged;
			}
		}

		private void OnSettingChanged(OnSettingChangedArgs args)
		{
			if (_light != null)
			{
				switch (args.PropertyName)
				{
					case nameof(SettingsManager.FlashlightIntensity):
					// A null property name is handled like a flashlight intensity change, so the
					// intensity is re-applied.
					case null:
						SetIntensity(args.SettingsManager.FlashlightIntensity);
						break;
				}
			}
		}

		private void SetIntensity(float intensity)
		{
			if (_light != null)
			{
				// E.g. a setting of 100 gives 5.2 and 50 gives 2.6.
				_light.intensity = (_defaultIntensity * intensity) / 100f;
			}
		}
		
		public void TurnOn()
		{
			Messenger.Broadcast(new MessengerEventPlaySoundAtVector3(
				_switchOnSound,
				transform.position
			));
			
			_switch.DOLocalMoveX(_switchOnLocalPositionX, 0.07f);

			_light.gameObject.SetActive(true);
		}

		public void TurnOff(bool playSound)
		{
			if (playSound)
			{
				Messenger.Broadcast(new MessengerEventPlaySoundAtVector3(
					_switchOffSound,
					transform.position
				));
			}
			
			_switch.DOLocalMoveX(_switchOffLocalPosition.x, 0.07f);

			_light.gameObject.SetActive(false);
		}

		private void OnDisable()
		{
			TurnOff(false);
		}
	}
}
