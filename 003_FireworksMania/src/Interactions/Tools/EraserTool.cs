/*
 * For the owning player, tracks the nearest-listed erasable rigidbody object being looked at
 * within 5 units, highlights it red, and erases it on a primary trigger or while secondary is
 * held. Look targets arrive through MessengerEventPlayerLookAtObjects, which is listened to only
 * between Enable and Disable. Networked targets are erased on the server, directly when the owner
 * is the server and through a server RPC otherwise; objects without a NetworkObject are erased and
 * destroyed locally. The server looks up the id, calls Erase, and destroys or despawns the object
 * unless it has a Player component.
 */
using FireworksMania.Common;
using FireworksMania.Core.Behaviors;
using FireworksMania.Core.Utilities;
using FireworksMania.Core.Messaging;
using Unity.Netcode;
using FireworksMania.Core.Attributes;
using FireworksMania.Input;
using FireworksMania.ScriptableObjects;
using UnityEngine;

namespace FireworksMania.Interactions.Tools
{
	public class EraserTool : BaseTool
	{
		[Header("Common")]
		private IErasable _currentLookingAtRemoveable = null;
		private GameObject _currentLookingAtGameObject = null;

		[Header("Sounds")]
		[SerializeField, GameSound] private string _eraserSound;

		[Header("Tooltips")] 
		public TooltipMetadata RemoveObjectTooltip;
		public TooltipMetadata RemoveMassObjectTooltip;

		private readonly float _maxInteractDistance = 5f;
		
		public override void Enable()
		{
			if (IsOwner)
			{
				Messenger.AddListener<MessengerEventPlayerLookAtObjects>(OnPlayerLookAtObjects);
				RemoveObjectTooltip.Show();
				RemoveMassObjectTooltip.Show();
			}

			base.Enable();
		}
		
		public override void Disable()
		{
			if (IsOwner)
			{
				Messenger.RemoveListener<MessengerEventPlayerLookAtObjects>(OnPlayerLookAtObjects);
				RemoveObjectTooltip.Hide();
				RemoveMassObjectTooltip.Hide();
				// Passing null clears the target and stops the highlight, so nothing stays
				// selected after the tool is put away.
				OnLookingAtGameObjectsChanged(null);
			}
			
			base.Disable();
		}
		private void OnPlayerLookAtObjects(MessengerEventPlayerLookAtObjects args)
		{
			OnLookingAtGameObjectsChanged(args.GameObjects);
		}
		
		private void OnLookingAtGameObjectsChanged(GameObject[] lookingAtObjects)
		{
			if (lookingAtObjects == null || lookingAtObjects.Length == 0)
			{
				ResetTarget();
				
				return;
			}
			
			// The first qualifying object wins and ends the loop; each non-qualifying object
			// before it calls ResetTarget, broadcasting a stop-highlight every time.
			foreach (GameObject lookingAtObject in lookingAtObjects)
			{
				// IErasable is looked up on the collider's attached rigidbody rather than the hit
				// object, so a child collider resolves to the body's object, which becomes the
				// highlighted and erased target.
				var attachedRigidBody = lookingAtObject?.GetComponent<Collider>()?.attachedRigidbody;
				var removable = attachedRigidBody?.GetComponent<IErasable>();
				// Reach is measured from the tool to the hit object, not to the rigidbody's
				// object.
				if (removable != null && IsWithinReach(lookingAtObject))
				{
					_currentLookingAtRemoveable = removable;
					_currentLookingAtGameObject = attachedRigidBody.gameObject;
					Messenger.Broadcast(new MessengerEventStartHighlightObject(
						_currentLookingAtGameObject, 
						ObjectHighlightManager.HighlightColor.Red
					));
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

			_currentLookingAtGameObject = null;
			_currentLookingAtRemoveable = null;
		}
		
		private void Update()
		{
			if (!IsOwner)
			{
				return;
			}
			
			if (InputManager.Instance.PrimaryActionTriggered && _currentLookingAtRemoveable != null)
			{
				TryEraseCurrentLookingAtGameObject();
			}
			else if (InputManager.Instance.SecondaryActionPressed && _currentLookingAtRemoveable != null)
			{
				TryEraseCurrentLookingAtGameObject();
			}
		}
		
		private void TryEraseCurrentLookingAtGameObject()
		{
			var networkObj = _currentLookingAtGameObject.GetComponent<NetworkObject>();
			if (networkObj != null)
			{
				if(IsServer)
				{
					RequestToEraseGameObjectServerOnly(networkObj.NetworkObjectId);
				}
				else
				{
					RequestToEraseGameObjectServerRpc(networkObj.NetworkObjectId);
				}
			}
			else
			{
				Debug.LogWarning($"Only earasing '{_currentLookingAtGameObject.name}' locally as it's not an networkobject");
				_currentLookingAtRemoveable.Erase();
				_currentLookingAtGameObject.DestroyOrDespawn();
			}
			
			Messenger.Broadcast(new MessengerEventPlaySoundAtVector3(
				_eraserSound,
				_currentLookingAtGameObject.transform.position
			));
				
			// The target is cleared after every attempt, so another erase needs a fresh look
			// event.
			OnLookingAtGameObjectsChanged(null);
		}
		
		private bool IsWithinReach(GameObject target)
		{
			float distance = Vector3.Distance(transform.position, target.transform.position);
			return distance <= _maxInteractDistance;
		}

		[ServerRpc(RequireOwnership = true)]
		public void RequestToEraseGameObjectServerRpc(ulong objId, ServerRpcParams serverRpcParams = default)
		{
			RequestToEraseGameObjectServerOnly(objId, serverRpcParams);
		}

		public void RequestToEraseGameObjectServerOnly(ulong objId, ServerRpcParams serverRpcParams = default)
		{
			if (!IsServer)
			{
				Debug.LogError($"Unable to call {nameof(RequestToEraseGameObjectServerOnly)} if not {nameof(IsServer)}");
				return;
			}
			
			// An unknown id leaves networkObject null and the request ends quietly.
			NetworkManager.SpawnManager.SpawnedObjects.TryGetValue(objId, out var networkObject);

			if (networkObject == null)
			{
				return;
			}

			var removable = networkObject.GetComponent<IErasable>();

			if (removable == null)
			{
				return;
			}

			removable.Erase();

			// Players are erased but never destroyed or despawned here.
			if (networkObject.GetComponent<global::Player>() == null)
			{
				networkObject.gameObject.DestroyOrDespawn();
			}
		}
	}
}
