/*
 * Owner-side tool for inspecting and editing firing-system receivers within 3 units. A looked-at
 * receiver is highlighted white and its module and cue indices are shown on the display text.
 * Primary opens the edit UI set up for the current receiver; secondary resets that receiver's data
 * to default when it has a value. The owner registers the UI's canvas on network spawn and
 * unregisters it on despawn, and look events are handled only while the tool is enabled.
 */
using FireworksMania.Common;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Utilities;
using FireworksMania.Core.Messaging;
using FireworksMania.Input;
using FireworksMania.UI.FiringSystem;
using TMPro;
using UnityEngine;

namespace FireworksMania.Interactions.Tools
{
	public class FiringSystemTool : BaseTool
	{
		[Header("UI")]
		[SerializeField] private FiringSystemReceiverEditUIController _firingSystemReceiverEditUIController = null;
		[SerializeField] private TextMeshProUGUI _displayText = null;

		[Header("Interactions")]
		[SerializeField] private LayerMask _interactionLayerMask = ~0;
		private readonly float _maxInteractDistance = 3f;

		private IFiringSystemReceiver _currentFiringSystemReciver = null;

		private void Awake()
		{
			Preconditions.CheckNotNull(_firingSystemReceiverEditUIController, "_firingSystemReceiverEditUIController cannot be null", this);
			Preconditions.CheckNotNull(_displayText, "_displayText cannot be null", this);
		}

		public override void OnNetworkSpawn()
		{
			if (IsOwner)
			{
				_firingSystemReceiverEditUIController.RegisterCustomCanvas();
			}
			base.OnNetworkSpawn();
		}

		public override void OnNetworkDespawn()
		{
			if (IsOwner)
			{
				_firingSystemReceiverEditUIController.UnregisterCanvas();
			}
			base.OnNetworkDespawn();
		}

		public override void Enable()
		{
			if (IsOwner)
			{
				Messenger.AddListener<MessengerEventPlayerLookAtObjects>(OnPlayerLookAtObjects);
			}

			base.Enable();
		}
		
		public override void Disable()
		{
			if (IsOwner)
			{
				Messenger.RemoveListener<MessengerEventPlayerLookAtObjects>(OnPlayerLookAtObjects);
				// Clears the target, highlight and display text when the tool is put away.
				OnLookingAtGameObjectsChanged(null);
			}
			
			base.Disable();
		}
		
		
		private void OnPlayerLookAtObjects(MessengerEventPlayerLookAtObjects args)
		{
			OnLookingAtGameObjectsChanged(args.GameObjects);
		}

		private void Update()
		{
			if (!IsOwner)
			{
				return;
			}
			
			if (_currentFiringSystemReciver == null)
			{
				return;
			}
			
			if (InputManager.Instance.PrimaryActionTriggered)
			{
				_firingSystemReceiverEditUIController.Setup(_currentFiringSystemReciver);
				_firingSystemReceiverEditUIController.Show();
			}
			else if (InputManager.Instance.SecondaryActionTriggered && _currentFiringSystemReciver != null)
			{
				var data = _currentFiringSystemReciver.FiringSystemReceiverData;
				if (data.HasValue)
				{
					// Assigning default leaves HasValue false, so the next look update shows N/A
					// for module and cue.
					_currentFiringSystemReciver.FiringSystemReceiverData = default;
				}
			}
		}

		private void OnLookingAtGameObjectsChanged(GameObject[] lookingAtObjects)
		{
			if (lookingAtObjects == null || lookingAtObjects.Length == 0)
			{
				ResetTarget();
				
				return;
			}

			foreach (var lookingAtObject in lookingAtObjects)
			{
				if (lookingAtObject.OrNull() == null)
				{
					continue;
				}
				
				// Unlike the eraser, the receiver component is read from the looked-at object
				// itself, not from an attached rigidbody.
				var firingSystemReciver = lookingAtObject.GetComponent<IFiringSystemReceiver>();
				if (firingSystemReciver != null && IsWithinReach(lookingAtObject))
				{
					Messenger.Broadcast(new MessengerEventStartHighlightObject(
						lookingAtObject,
						ObjectHighlightManager.HighlightColor.White
					));

					_currentFiringSystemReciver = firingSystemReciver;

					if (!_currentFiringSystemReciver.FiringSystemReceiverData.HasValue)
					{
						_displayText.text = "Module:\nN/A\nCue:\nN/A";
					}
					else
					{
						_displayText.text =
							$"Module:\n{_currentFiringSystemReciver.FiringSystemReceiverData.ModuleIndex}\nCue:\n{_currentFiringSystemReciver.FiringSystemReceiverData.CueIndex}";
					}
					return;
				}
				else
				{
					ResetTarget();
				}
			}
		}

		private void ResetTarget()
		{
			Messenger.Broadcast(new MessengerEventStopHighlightObject());

			_currentFiringSystemReciver = null;
			
			// The placeholder text shows whenever nothing is targeted.
			_displayText.text = "...";
		}

		private bool IsWithinReach(GameObject target)
		{
			float distance = Vector3.Distance(transform.position, target.transform.position);
			return distance <= _maxInteractDistance;
		}
	}
}
