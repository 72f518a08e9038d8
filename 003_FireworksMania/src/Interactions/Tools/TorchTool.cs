/*
 * Drives a torch that, while on, plays sounds and a particle effect. Each frame it moves so its
 * ignition point sits on the current IIgnitable's ignite position and feeds that target an
 * ignition amount scaled by frame time. SetTarget supplies the target. With no usable target, the
 * torch tweens back to the local position captured in Awake, and disabling the component turns the
 * torch off.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Interactions.Tools
{
	public class TorchTool : NetworkBehaviour
	{
		public bool IsTurnedOn { get; private set; }

		[Header("TorchTool Settings")]
		[SerializeField]
		private float _ignitionForcePerSecond = 100;
		/// <summary>
		/// Not serialized, so it stays at 5 units; a target farther than that from the ignition
		/// point is neither approached nor ignited.
		/// </summary>
		private float _torchMaxMoveDistance = 5;
		[Header("Sounds")]
		[SoundGroup]
		[SerializeField]
		private string _torchBeginSound;
		[SerializeField]
		[SoundGroup]
		private string _torchOnSound;
		[SerializeField]
		[SoundGroup]
		private string _torchEndSound;

		[Header("Effects")]
		[SerializeField]
		private ParticleSystem _torchEffect;
		[SerializeField]
		private Transform _torchIgnitionPoint;
		private Vector3 _initialLocalPosition;
		private IIgnitable _currentTarget;

		private void Awake()
		{
			if (_torchEffect == null) { Debug.LogError("Missing Torch Effect on TorchTool", this); }
			if (_torchIgnitionPoint == null) { Debug.LogError("Missing Torch Ignition Point on TorchTool", this); }
			_torchEffect.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			// Rest pose that TurnOff and the no-target case tween back to.
			_initialLocalPosition = transform.localPosition;
		}

		public void TurnOn()
		{
			Messenger.Broadcast(new MessengerEventPlaySound(_torchBeginSound, transform, false, true));
			_torchEffect.Play();
			Messenger.Broadcast(new MessengerEventPlaySound(_torchOnSound, transform, false, true));
			IsTurnedOn = true;
		}

		public void TurnOff()
		{
			// The stop sound, effect clear and end sound happen only if the torch was on; the flag
			// is cleared either way.
			if (IsTurnedOn)
			{
				Messenger.Broadcast(new MessengerEventStopSound(_torchOnSound, transform));
				_torchEffect.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
				transform.DOLocalMove(_initialLocalPosition, 0.1f);
				Messenger.Broadcast(new MessengerEventPlaySound(_torchEndSound, transform));
			}
			IsTurnedOn = false;
		}

		public void SetTarget(Transform target)
		{
			if (target != null)
			{
				// Looks only on the target's own GameObject; if no IIgnitable is there, the torch
				// has no target.
				_currentTarget = target.GetComponent<IIgnitable>();
			}
			else
			{
				_currentTarget = null;
			}
		}

		private void Update()
		{
			if (IsTurnedOn)
			{
				if (_currentTarget != null && _currentTarget.Enabled &&
					 _currentTarget.IgnitePositionTransform.OrNull() != null)
				{
					var distance = Vector3.Distance(_torchIgnitionPoint.position, _currentTarget.IgnitePositionTransform.position);
					if (distance <= _torchMaxMoveDistance)
					{
						// Offset from ignition point to pivot: with the pivot at (0,0,0) and the
						// ignition point at (0,0,1) it is (0,0,-1), so a target at (3,0,0) gives
						// (3,0,-1), which puts the ignition point on the target.
						var diffVector = transform.position - _torchIgnitionPoint.position;
						var desiredPosition = _currentTarget.IgnitePositionTransform.position + diffVector;

						transform.DOMove(desiredPosition, 0.1f);
						// Scaled by frame time, so the target receives about 100 per second, which
						// is roughly 1.7 per frame at 60 frames per second.
						_currentTarget.Ignite(_ignitionForcePerSecond * Time.deltaTime);
					}
				}
				else
				{
					transform.DOLocalMove(_initialLocalPosition, 0.1f);
				}
			}
		}

		private void OnDisable()
		{
			// Stops the sound and effect whenever the component is disabled.
			TurnOff();
		}
	}
}
