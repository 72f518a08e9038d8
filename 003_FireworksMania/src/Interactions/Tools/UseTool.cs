/*
 * Lets the owning player use an IUseable object they look at, as long as it is within 5 units.
 * Look events choose the target, show a tooltip when the useable asks for interaction UI, and end
 * any use on the previous target. Update begins and ends a use from the interact input. Trigger
 * contacts highlight useables that request it, and remote copies are disabled.
 */
using FireworksMania.Common;
using FireworksMania.Core;
using FireworksMania.Core.Behaviors;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.PlayerRig.Player;
using FireworksMania.Input;
using FireworksMania.ScriptableObjects;
using UnityEngine;

namespace FireworksMania.Interactions.Tools
{
	public class UseTool : BaseTool
	{
		[Header("Tooltips")]
		[SerializeField]
		private TooltipMetadata _tooltipUse;

		private float _maxInteractDistance = 5f;
		private IUseable _currentLookingAtUseable;
		private GameObject _currentLookingAtGameObject;

		private void Awake()
		{
			AnimateOnEnable = false;
		}

		public override void OnNetworkSpawn()
		{
			base.OnNetworkSpawn();
			if (IsOwner)
			{
				Messenger.AddListener<MessengerEventPlayerLookAtObject>(OnPlayerLookAtObject);
			}
			else
			{
				// Remote copies never run Update, so only the owner's input starts or ends a use.
				enabled = false;
			}
		}

		public override void Enable()
		{
			// The tooltip starts hidden each time the tool is enabled.
			_tooltipUse.Hide();

			base.Enable();
		}

		public override void Disable()
		{
			// Passing null ends any use in progress and hides the previous target's tooltip before
			// the tool turns off.
			OnLookingAtGameObjectChanged(null);

			base.Disable();
		}

		private void OnPlayerLookAtObject(MessengerEventPlayerLookAtObject args)
		{
			// The listener stays registered while the tool is disabled, so events are dropped here
			// instead.
			if (!isActiveAndEnabled)
			{
				return;
			}

			OnLookingAtGameObjectChanged(args?.GameObject);
		}

		private void OnLookingAtGameObjectChanged(GameObject gameObject)
		{
			// When the target changes, the old target's use is ended and its tooltip hidden before
			// the new one is checked.
			if (gameObject != _currentLookingAtGameObject)
			{
				if (_currentLookingAtUseable != null && _currentLookingAtUseable.IsInUse)
				{
					_currentLookingAtUseable.EndUse();
				}
				if (_currentLookingAtGameObject != null)
				{
					Messenger.Broadcast(new MessengerEventTooltipDynamic(_tooltipUse, _currentLookingAtGameObject, false));
				}
			}

			// A null or out-of-reach target clears both fields, so Update stops acting on it.
			if (gameObject == null || !IsWithinReach(gameObject))
			{
				_currentLookingAtUseable = null;
				_currentLookingAtGameObject = null;
				return;
			}

			_currentLookingAtUseable = gameObject?.GetComponent<IUseable>();
			_currentLookingAtGameObject = gameObject;

			// The tooltip, carrying the useable's custom text, is broadcast again on each look
			// event that lands here, including repeats for the same object.
			if (_currentLookingAtUseable != null && _currentLookingAtUseable.ShowInteractionUI)
			{
				Messenger.Broadcast(new MessengerEventTooltipDynamic(_tooltipUse, _currentLookingAtGameObject, true, _currentLookingAtUseable.CustomText));
			}
		}

		private void Update()
		{
			if (_currentLookingAtUseable != null)
			{
				// A use begins only if one is not already running and ends only if one is, so each
				// press pairs with one BeginUse and one EndUse.
				if (InputManager.Instance.InteractActionTriggered && !_currentLookingAtUseable.IsInUse)
				{
					_currentLookingAtUseable.BeginUse();
				}

				if (InputManager.Instance.InteractActionCanceled && _currentLookingAtUseable.IsInUse)
				{
					_currentLookingAtUseable.EndUse();
				}
			}
		}

		private bool IsWithinReach(GameObject target)
		{
			// Measured between pivots, not collider surfaces: an object whose pivot is 6 units
			// away is out of reach even if its surface is closer.
			var distance = Vector3.Distance(transform.position, target.transform.position);
			return distance <= _maxInteractDistance;
		}

		private void OnTriggerEnter(Collider other)
		{
			IUseable useable = other.gameObject.GetComponent<IUseable>();
			if (useable != null && useable.ShowHighlight)
			{
				Messenger.Broadcast(new MessengerEventStartHighlightObject(other.gameObject, ObjectHighlightManager.HighlightColor.White));
			}
		}

		private void OnTriggerExit(Collider other)
		{
			IUseable useable = other.gameObject.GetComponent<IUseable>();
			if (useable != null && useable.ShowHighlight)
			{
				Messenger.Broadcast(new MessengerEventStopHighlightObject(other.gameObject));
			}
		}

		public override void OnDestroy()
		{
			// Removes the look listener that OnNetworkSpawn added on the owner.
			Messenger.RemoveListener<MessengerEventPlayerLookAtObject>(OnPlayerLookAtObject);
			base.OnDestroy();
		}
	}
}
