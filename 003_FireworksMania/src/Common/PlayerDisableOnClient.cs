/*
 * On every peer except the owner of this player object, turns off the listed behaviours and
 * deactivates the listed objects once at network spawn; the owner keeps them active.
 */
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Common
{
    public class PlayerDisableOnClient : NetworkBehaviour
    {
        [SerializeField] private MonoBehaviour[] _components;
        [SerializeField] private GameObject[] _gameObjects;
        
        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            if (!IsOwner)
            {
                DisableComponentsAndGameObjects();
            }
        }

        private void DisableComponentsAndGameObjects()
        {
            // Every entry is dereferenced, so each array slot must be assigned.
            foreach (var component in _components)
            {
                component.enabled = false;
            }

            foreach (var gameObject in _gameObjects)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
