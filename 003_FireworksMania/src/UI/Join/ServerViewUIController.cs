/*
 * Runs the join screen, which has a host list and a details panel. Start checks both references,
 * subscribes to selection in the host list, hides the details and mod-loading panels, and, if the
 * player is signed in, leaves every lobby they are still in. Picking an entry stores it and shows
 * its details. JoinSelectedServer checks the game version and the acceptance of the mod terms,
 * joins the lobby by its id and hands it to SceneLoadingManager to load as a client. The
 * mod-loading progress panel replaces the content panel during this, and the finally block
 * switches them back.
 */
using System;
using Cysharp.Threading.Tasks;
using FireworksMania.Common;
using FireworksMania.Core.Utilities;
using FireworksMania.UI.Join;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using UnityEngine;
using UnityEngine.SceneManagement;
using AsyncOperation = UnityEngine.AsyncOperation;
using Debug = UnityEngine.Debug;

namespace FireworksMania.UI.Join
{
  public class ServerViewUIController : MonoBehaviour
  {
    [SerializeField]
    private HostListUIController _hostList;

    [SerializeField]
    private HostDetailsUIController _hostDetails;
    
    [SerializeField]
    private GameObject _modLoadingProgressUI;

    [SerializeField]
    private GameObject _contentPanelUI;

    private ServerListItemData _selectedServerListItemData;
    
    /// <summary>
    /// Because Start is async void, Unity does not wait for the lobby cleanup that Start awaits at
    /// its end.
    /// </summary>
    private async void Start()
    {
      if (_hostList == null)
      {
        Debug.Log("Missing _hostList on ServerViewUIController", this);
        // A missing reference disables the component and returns before subscribing, so none of
        // the later setup happens.
        enabled = false;
        return;
      }
      if (_hostDetails == null)
      {
        Debug.Log("Missing _hostDetails on ServerViewUIController", this);
        enabled = false;
        return;
      }

      _hostList.OnServerLobbySelected += HostListOnHostLobbySelected;

      _modLoadingProgressUI.SetActive(false);
      _hostDetails.gameObject.SetActive(false);

      await LeaveAllLobbies();
    }
    
    private void OnDestroy()
    {
      // Guarded because _hostList may be null when Start returned early; removing a handler that
      // was never added has no effect.
      if (_hostList != null)
      {
        _hostList.OnServerLobbySelected -= HostListOnHostLobbySelected;
      }
    }

    private void HostListOnHostLobbySelected(ServerListItemData serverListItemData)
    {
      _selectedServerListItemData = serverListItemData;
      _hostDetails.gameObject.SetActive(true);
      _hostDetails.Show(serverListItemData);
    }

    public async void RefreshServerList()
    {
      // Both panels are set back to the list state before the host list refreshes.
      _contentPanelUI.SetActive(true);
      _modLoadingProgressUI.SetActive(false);
      await _hostList.RefreshServerList();
    }

    private async UniTask LeaveAllLobbies()
    {
      try
      {
        // A player who is not signed in has no lobbies to leave, so no service call is made.
        if (!AuthenticationService.Instance.IsSignedIn)
          return;
        
        var joinedLobbies = await LobbyService.Instance.GetJoinedLobbiesAsync();

        foreach (var lobbyId in joinedLobbies)
        {
          Debug.Log($"Leaving lobby '{lobbyId}'");
          // A 250 ms pause comes before each removal, so leaving 4 lobbies takes at least one
          // second.
          await UniTask.Delay(250);
          await LobbyService.Instance.RemovePlayerAsync(lobbyId, AuthenticationService.Instance.PlayerId);
        }
      }
      catch (Exception e)
      {
        Debug.LogException(e);
      }
    }

    public async void JoinSelectedServer()
    {
      if (_selectedServerListItemData != null)
      {
        // Versions are compared as exact strings, so 1.2 and 1.2.0 count as different.
        if (_selectedServerListItemData.PublicLobbyData.GameVersion != Application.version)
        {
          UINotificationManager.Instance.ShowOkModalPopup(
            "Error",
            $"Unable to join game with different version. Server game version '{_selectedServerListItemData.PublicLobbyData.GameVersion}', your game version '{Application.version}'",
            "Ok");
          return;
        }

        if (!SettingsManager.Instance.ModTermsOfUseAccepted)
        {
          // Without accepted mod terms, the acceptance popup is shown and no join is attempted.
          UINotificationManager.Instance.ShowAcceptModIoTermsPopup();
          return;
        }

        try
        {
          var lobby = await LobbyService.Instance.JoinLobbyByIdAsync(_selectedServerListItemData.Lobby.Id);
          if (lobby != null)
          {
            _contentPanelUI.SetActive(false);
            _modLoadingProgressUI.SetActive(true);
            await SceneLoadingManager.Instance.LoadGameAsClientAsync(lobby);
          }
          else
          {
            // A null lobby result is reported with the lobby id instead of being treated as an
            // exception.
            UINotificationManager.Instance.ShowOkModalPopup("Unable to join", $"No game found with lobby id {_selectedServerListItemData.Lobby.Id}", "Ok");
          }
        }
        catch (Exception e)
        {
          // Any exception from joining or loading is shown to the player by its message and also
          // logged.
          UINotificationManager.Instance.ShowOkModalPopup("Error", e.Message, "Ok");
          Debug.LogException(e);
        }
        finally
        {
          // The finally block runs on every outcome, including after a successful load, and each
          // panel is checked through OrNull before it is reactivated or hidden.
          if (_contentPanelUI.OrNull() != null)
          {
            _contentPanelUI.SetActive(true);
          }

          if (_modLoadingProgressUI.OrNull() != null)
          {
            _modLoadingProgressUI.SetActive(false);
          }
        }
      }
    }
  }
}
