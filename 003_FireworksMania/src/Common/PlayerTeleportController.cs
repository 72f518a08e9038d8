/*
 * Teleports the host's own player to the point the main camera is aimed at when the teleport
 * button is pressed. Start caches the camera and character controller, OnNetworkSpawn disables the
 * component on every other player, and enabling or disabling subscribes or unsubscribes the button
 * handler.
 */
using FireworksMania.Input;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Common
{
    public class PlayerTeleportController : NetworkBehaviour
    {
        /// <summary>
        /// Farthest hit, in world units, that the teleport ray will accept.
        /// </summary>
        [SerializeField] private float _maxTeleportDistance = 350;
        [SerializeField] private LayerMask _mask;

        private FMCharacterController _characterController;
        private Camera _camera;
        
        private void Start()
        {
            _camera = CameraManager.Instance.MainCamera;
            if (_camera == null)
            {
                Debug.LogError($"_camera is missing on {nameof(PlayerTeleportController)}", this);
                enabled = false;
                
                return;
            }
            
            _characterController = GetComponent<FMCharacterController>();
            if (_characterController == null)
            {
                Debug.LogError("Missing 'FMCharacterController' on 'PlayerTeleportController'", this);
                enabled = false;
            }
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            // Disabling runs OnDisable, which removes the button handler, so only the host's own
            // player responds to the button.
            if (!IsHost || !IsOwner)
            {
                // Teleport is the host's own player only
                enabled = false;
            }
        }

        /// <summary>
        /// Subscribing here ties input handling to the enabled state; a component disabled by Start
        /// or OnNetworkSpawn stops receiving the button.
        /// </summary>
        private void OnEnable()
        {
            InputManager.Instance.OnTeleportButtonTriggered += Instance_OnTeleportButtonTriggered;    
        }

        private void OnDisable()
        {
            InputManager.Instance.OnTeleportButtonTriggered -= Instance_OnTeleportButtonTriggered;
        }

        private void Instance_OnTeleportButtonTriggered()
        {
            // Check if the ray hits something at the specified distance
            if (Physics.Raycast(_camera.ViewportPointToRay(Vector3.one * 0.5f), out var hit, _maxTeleportDistance, _mask))
            {
                // Lands exactly on the hit point with identity rotation; a miss leaves the player
                // where they are.
                _characterController.SetPositionAndRotation(hit.point, Quaternion.identity, false);
            }
        }
    }
}
