/*
 * On the owning client, casts a ray each frame from the centre of the main camera's view and
 * reports what the player looks at through Messenger. It first broadcasts every object the ray
 * passes through. It then tracks the first hit as the current target and broadcasts a look-at
 * event when that target changes, or null when nothing is hit. A tool item change rebroadcasts the
 * current target.
 */
using System.Linq;
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using Unity.Netcode;
using UnityEngine;
namespace FireworksMania.Interactions
{
    public class LookingAtGameObject : NetworkBehaviour
    {
        public GameObject CurrentLookingAtGameObject => _currentLookingAtGameObject;
        private float _interactDistance = 100f;
        [SerializeField] private LayerMask _mask;
        [SerializeField] private GameObject _playerGameObject;
        private Camera _camera;
        private GameObject _currentLookingAtGameObject;
        /// <summary>
        /// Holds up to 25 hits; any further hits along the ray are left out of the all-objects
        /// list.
        /// </summary>
        private RaycastHit[] _raycastHitBuffer = new RaycastHit[25];
        private float _closestKnownRayHitDistance;
        private void Start()
        {
            _camera = Common.CameraManager.Instance.MainCamera;
            if (_camera == null)
            {
                Debug.LogError($"{nameof(LookingAtGameObject)} missing _camera", this);
                // Disabling stops Update, so no raycasts run without a camera or player object.
                enabled = false;
            }
            if (_playerGameObject == null)
            {
                Debug.LogError($"{nameof(LookingAtGameObject)} missing _playerGameObject", this);
                enabled = false;
            }
        }
        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            // Only the owner subscribes, matching Update, which raycasts only for the owner.
            if (IsOwner)
            {
                Messenger.AddListener<MessengerEventToolItemChanged>(OnToolItemChanged);
            }
        }
        public override void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventToolItemChanged>(OnToolItemChanged);
            base.OnDestroy();
        }
        private void Update()
        {
            if (!IsOwner)
            {
                return;
            }
            LookForGameObject();
        }
        private void LookForGameObject()
        {
            var ray = CenterRay();
            var count = Physics.RaycastNonAlloc(ray, _raycastHitBuffer, _interactDistance, _mask);
            // Take(count) keeps only this cast's hits, because buffer entries past count may be
            // empty or left over from earlier casts.
            var lookAtGameObjects = _raycastHitBuffer.Take(count).Select(x => x.collider.gameObject).ToArray();
            Messenger.Broadcast(new MessengerEventPlayerLookAtObjects(lookAtGameObjects, _playerGameObject));
            if (Physics.Raycast(ray, out var hitInfo, _interactDistance, _mask))
            {
                var newObject = hitInfo.collider.gameObject;
                // The same object at a distance within 0.3 of the stored one sends no event. With
                // a stored 5.0, a new 5.2 returns here. A new 5.4 resets, broadcasting null, then
                // broadcasts the same object again with 5.4 as the new reference.
                if (_currentLookingAtGameObject != null && _currentLookingAtGameObject == newObject
                    && Mathf.Abs(hitInfo.distance - _closestKnownRayHitDistance) <= 0.3f)
                {
                    return;
                }
                ResetCurrentLookingAt();
                _closestKnownRayHitDistance = hitInfo.distance;
                _currentLookingAtGameObject = newObject;
                InvokeOnLookingAtGameObjectChanged();
            }
            else
            {
                // With no hit this broadcasts null on every frame, not only when a target is lost.
                ResetCurrentLookingAt();
            }
        }
        private void OnToolItemChanged(MessengerEventToolItemChanged args)
        {
            InvokeOnLookingAtGameObjectChanged();
        }
        private void InvokeOnLookingAtGameObjectChanged()
        {
            Messenger.Broadcast(new MessengerEventPlayerLookAtObject(_currentLookingAtGameObject, _playerGameObject));
        }
        private void ResetCurrentLookingAt()
        {
            _closestKnownRayHitDistance = 0f;
            _currentLookingAtGameObject = null;
            Messenger.Broadcast(new MessengerEventPlayerLookAtObject(null, _playerGameObject));
        }
        private Ray CenterRay()
        {
            // Viewport coordinates (0.5, 0.5) are the centre of the camera's view.
            return _camera.ViewportPointToRay(Vector3.one * 0.5f);
        }
    }
}
