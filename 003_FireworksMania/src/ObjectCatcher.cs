/*
 * Trigger volume that removes whatever enters it. Objects with a UseTool or Enviro.EnviroManager
 * component are skipped on every peer, and objects without a NetworkBehaviour are destroyed
 * locally by each peer. Networked objects are handled only on the server, which respawns players
 * through a client RPC, destroys fireworks, despawns spawned NetworkObjects, and otherwise
 * destroys or deactivates the object. Deactivated objects are remembered in a list that
 * ListCatchedDebris can log.
 */
using System.Collections.Generic;
using FireworksMania.Core.Behaviors.Fireworks;
using FireworksMania.Core.Utilities;
using FireworksMania.Common;
using FireworksMania.Interactions.Tools;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// A component that catches and handles objects triggered in a level
/// </summary>
public class ObjectCatcher : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (ShouldIgnoredOnBothClientAndServer(other.gameObject))
        {
            return;
        }
        
        HandleCatchedObject(other.gameObject);
    }
    
    private void HandleCatchedObject(GameObject catchedGameObject)
    {
        var networkComponent = catchedGameObject.GetComponent<NetworkBehaviour>();
        // Non-networked objects exist separately on each peer, so every peer destroys its own copy
        // here, before the server-only check.
        if (networkComponent.OrNull() == null)
        {
            Destroy(catchedGameObject);
            return;
        }
            
        // From here on only the server acts; on a client, a networked object entering the trigger
        // is left untouched.
        if (!NetworkManager.Singleton.IsServer)
        {
            return;
        }
        
        // Players are not removed: the server asks clients, through the RPC, to move the player
        // back to its start position.
        if (catchedGameObject.GetComponent<PlayerRespawnController>().OrNull() != null)
        {
            catchedGameObject.GetComponent<PlayerRespawnController>().RespawnAtStartPositionClientRpc();
            return;
        }

        var fireworkBehavior = catchedGameObject.GetComponent<BaseFireworkBehavior>().OrNull();
        if (fireworkBehavior != null)
        {
            Destroy(fireworkBehavior.gameObject);
            return;
        }
            
        if (networkComponent.OrNull() != null)
        {
            // A spawned NetworkObject is despawned so the removal reaches clients; an unspawned
            // one exists only locally and is simply destroyed.
            var networkObj = catchedGameObject.GetComponent<NetworkObject>();
            if (networkObj.OrNull() != null)
            {
                if (networkObj.IsSpawned)
                {
                    networkObj.Despawn();
                }
                else
                {
                    Destroy(catchedGameObject);
                }
            }
            else
            {
                // Without a NetworkObject the object cannot be despawned, so it is hidden rather
                // than destroyed and kept in the list.
                catchedGameObject.SetActive(false);
                _catchedNetworkDebris?.Add(catchedGameObject);
            }
        }
        else
        {
            Destroy(catchedGameObject);
        }
    }

    /// <summary>
    /// Returns true for objects carrying an Enviro.EnviroManager or UseTool component, which the
    /// catcher never touches on any peer.
    /// </summary>
    private bool ShouldIgnoredOnBothClientAndServer(GameObject catchedGameObject)
    {
        // Ignore Enviro Manager
        if (catchedGameObject.GetComponent<Enviro.EnviroManager>() != null)
        {
            return true;
        }
        
        if (catchedGameObject.GetComponent<UseTool>() != null)
        {
            return true;
        }

        return false;
    }

    private List<GameObject> _catchedNetworkDebris = new();
    
    /// <summary>
    /// This method debug logs the names of all non-null GameObjects in the _catchedNetworkDebris list.
    /// </summary>
    private void ListCatchedDebris()
    {
        // Loop through each GameObject in the _catchedNetworkDebris list
        foreach (var debris in _catchedNetworkDebris)
        {      
            // Check if the GameObject is not null
            if (debris.OrNull() != null)
            {
                // Debug log the name of the GameObject
                Debug.Log($"Catched '{debris.name}'", debris);
            }
        }
    }   
}
