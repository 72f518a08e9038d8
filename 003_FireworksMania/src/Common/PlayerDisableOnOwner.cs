/*
 * The reverse of PlayerDisableOnClient: at network spawn, only the owning peer turns off the
 * listed behaviours and deactivates the listed objects, so they stay active on every other peer.
 */
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Common
{
    public class PlayerDisableOnOwner : NetworkBehaviour
    {
        [SerializeField] private MonoBehaviour[] _components;
        [SerializeField] private GameObject[] _gameObjects;
        
        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            if (IsOwner)
            {
                DisableComponentsAndGameObjects();
            }
        }

        private void DisableComponentsAndGameObjects()
        {
            // Unassigned or destroyed entries compare equal to null under Unity's object equality
            // and are skipped instead of throwing.
            foreach (var component in _components)
            {
                if (component == null)
                {
                    continue;
                }
                
                component.enabled = false;
            }

            foreach (var gameObject in _gameObjects)
            {
                if (gameObject == null)
                {
                    continue;
                }
                
                gameObject.SetActive(false);
            }
        }
    }
}
