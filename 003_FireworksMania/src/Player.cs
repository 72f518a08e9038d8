/*
 * Networked player hub that caches its PlayerNameController and the CameraManager singleton in
 * Awake, failing through Preconditions if either is missing, and exposes the player name and main
 * camera from them.
 */
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using FireworksMania.Input;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// This is an implementation class gathering player's components together for the game to reference
/// </summary>
[SelectionBase]
public class Player : NetworkBehaviour
{
    private PlayerNameController _playerNameController;
    private CameraManager _cameraManager;

    private void Awake()
    {
        _playerNameController = GetComponent<PlayerNameController>();
        _cameraManager = CameraManager.Instance;

        Preconditions.CheckNotNull(_playerNameController, this);
        Preconditions.CheckNotNull(_cameraManager, this);
    }
    
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        // Only the owning client enables input and broadcasts the spawn event, so remote copies of
        // this player never do either.
        if (IsOwner)
        {
            InputManager.Instance.gameObject.SetActive(true);
            Messenger.Broadcast(new MessengerEventOwnerPlayerSpawned(this));
        }
    }

    public string PlayerName => _playerNameController.PlayerName;

    public Camera Camera => _cameraManager.MainCamera;
}
