/*
 * Keeps a networked on/off flag that everyone can read but only the owner can write; Toggle flips
 * it, and each instance reacts through OnValueChanged by switching its local Flashlight and, for
 * the owner, swapping the on and off tooltips.
 */
using FireworksMania.ScriptableObjects;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.Serialization;

namespace FireworksMania.Interactions.Tools
{
	public class FlashlightTool : BaseTool
	{
		[SerializeField] private Flashlight _flashlight = null;

		private NetworkVariable<bool> _flashlightTurnedOn = new(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
		
		[Header("Tooltips")] 
		public TooltipMetadata TurnOnToolTip;
		public TooltipMetadata TurnOffToolTip;

		private void Awake()
		{
			if (_flashlight == null)
			{
				Debug.LogError("Missing flashlight for the flashlight tool", this);
			}
		}

		public override void OnNetworkSpawn()
		{
			base.OnNetworkSpawn();
			
			_flashlightTurnedOn.OnValueChanged += (previousValue, newValue) =>
			{
				RefreshFlashlightState(newValue);
			};
			
			// A value that is already true at spawn raises no change event, so it is applied once
			// here; false needs nothing because Flashlight starts switched off in Awake.
			if (_flashlightTurnedOn.Value)
			{
				RefreshFlashlightState(_flashlightTurnedOn.Value);
			}
		}

		private void OnEnable()
		{
			if (IsOwner)
			{
				TurnOnToolTip.Show();
			}
		}

		private void OnDisable()
		{
			if (IsOwner)
			{
				TurnOnToolTip.Hide();
				TurnOffToolTip.Hide();
			}
		}

		private void RefreshFlashlightState(bool turnOn)
		{
			if (!turnOn)
			{
				if (IsOwner)
				{
					TurnOffToolTip.Hide();
					TurnOnToolTip.Show();
				}
				
				// The switch-off sound is requested on every instance that receives the change.
				_flashlight.TurnOff(true);
				return;
			}
			else
			{
				if (IsOwner)
				{
					TurnOffToolTip.Show();
					TurnOnToolTip.Hide();
				}

				_flashlight.TurnOn();
			}
		}
		
		public void Toggle()
		{
			_flashlightTurnedOn.Value = !_flashlightTurnedOn.Value;
		}
	}
}
