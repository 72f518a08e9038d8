/*
 * Remembers where the owning player first spawned and can move them back there, either from the
 * "fm-player-respawn" console command or from an RPC sent to the owner. Only the owner records and
 * applies the pose.
 */
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Common
{
    public class PlayerRespawnController : NetworkBehaviour
    {
        [SerializeField] private FMCharacterController _characterController;

        private Vector3 _initialSpawnPosition;
        private Quaternion _initialSpawnRotation;

        private void Awake()
        {
            if (_characterController == null)
            {
                Debug.LogError("Missing 'FMCharacterController' on 'PlayerRespawnController'", this);
                // Disabling does not stop RespawnAtStartPosition, which still uses the missing
                // controller.
                enabled = false;
            }
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            if (IsOwner)
            {
                // On non-owners these stay at their defaults, but they are never used there
                // because the respawn also checks IsOwner.
                _initialSpawnPosition = transform.position;
                _initialSpawnRotation = transform.rotation;
            }
        }
        
        [QFSW.QC.Command("fm-player-respawn")]
        public void RespawnAtStartPosition()
        {
            if (IsOwner)
            {
                _characterController.SetPositionAndRotation(_initialSpawnPosition, _initialSpawnRotation, true);
            }
        }
        
        /// <summary>
        /// Sent only to the owning client, the only one holding the recorded pose, so other peers
        /// can trigger a respawn for that player.
        /// </summary>
        [Rpc(SendTo.Owner)]
        public void RespawnAtStartPositionClientRpc()
        {
            RespawnAtStartPosition();
        }
    }
}
