/*
 * Drives the blueprint panel: it loads the file list at Start, records the row the list reports as
 * selected, and offers load, overwrite, save-as, delete and clear actions through
 * FireworksManager's blueprint manager. Every action that opens a modal popup first saves the
 * current input context and switches to TextInputGeneral right after showing the popup. Both the
 * yes and no callbacks then put the saved context back. Long operations are wrapped in
 * OnLoading/OnLoadingCompleted, and the awaited calls use a token tied to this object's lifetime.
 * When the owner player spawns, only a host sees the blueprint UI; other players see the
 * not-supported notice.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Doozy.Runtime.Signals;
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using FireworksMania.Input;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

namespace FireworksMania.UI.Inventory
{
  public class BlueprintUIController : MonoBehaviour
  {
    [Header("Experimental")]
    [SerializeField]
    private GameObject _notYetSupportedInMultiplayerUIContainer;

    [SerializeField]
    private GameObject _blueprintUIContainer;

    [Header("UI Elements")]
    [SerializeField]
    private BlueprintsFileListUIController _blueprintsFileListUiController;

    [Header("Events")]
    [SerializeField]
    private UnityEvent OnLoading;
    
    [SerializeField]
    private UnityEvent OnLoadingCompleted;
    
    private BlueprintListItemUIController _selectedBlueprintButton;
    /// <summary>
    /// Set once in Awake; it is cancelled when this GameObject is destroyed, so pending loads,
    /// saves and refreshes stop.
    /// </summary>
    private CancellationToken _cancellationToken;

    private void Awake()
    {
      _blueprintsFileListUiController.CheckNotNull(this);
      _notYetSupportedInMultiplayerUIContainer.CheckNotNull(this);
      _blueprintUIContainer.CheckNotNull(this);
      // Selecting a row only records it; nothing is loaded or saved until an action method is
      // called.
      _blueprintsFileListUiController.OnSelected += async btn =>
      {
        OnBlueprintFileListButtonSelectedAsync(btn);
      };
      _cancellationToken = this.GetCancellationTokenOnDestroy();
      
      Messenger.AddListener<MessengerEventOwnerPlayerSpawned>(PlayerSpawned);
    }

    private void PlayerSpawned(MessengerEventOwnerPlayerSpawned arg)
    {
      // Exactly one of the two containers is active: the blueprint UI on the host, the notice
      // everywhere else.
      _notYetSupportedInMultiplayerUIContainer.SetActive(!NetworkManager.Singleton.IsHost);
      _blueprintUIContainer.SetActive(NetworkManager.Singleton.IsHost);
    }
    
    private void Start()
    {
      // Start runs after Awake, so the token and the selection handler already exist for this
      // first refresh.
      RefreshBlueprintList();
    }

    private void OnBlueprintFileListButtonSelectedAsync(BlueprintListItemUIController button)
    {
      _selectedBlueprintButton = button;
    }

    /// <summary>
    /// Uses async void so a UI event can call it directly; the work happens in
    /// RefreshBlueprintListAsync.
    /// </summary>
    public async void RefreshBlueprintList()
    {
      await RefreshBlueprintListAsync(_cancellationToken);
    }

    private async UniTask RefreshBlueprintListAsync(CancellationToken token)
    {
      OnLoading?.Invoke();
      _blueprintsFileListUiController.ShowLoading();
      var filePaths = await FireworksManager.Instance.BlueprintManager.GetBlueprintFilePathsAsync(token);
      // Each cancellation check throws OperationCanceledException, so a destroyed panel's UI is
      // not touched after an await.
      token.ThrowIfCancellationRequested();
      // The indicator is hidden here because PopulateAsync shows and hides it again for its own
      // work.
      _blueprintsFileListUiController.HideLoading();
      await _blueprintsFileListUiController.PopulateAsync(filePaths, token);
      token.ThrowIfCancellationRequested();
      OnLoadingCompleted?.Invoke();
    }

    public void ClearFireworks()
    {
      // Saved before the popup opens so that either answer can restore it.
      var previousContext = InputManager.Instance.CurrentContext;
      UINotificationManager.Instance.ShowYesNoModalPopup(
        "Clear fireworks",
        "Sure you want to remove all fireworks?",
        () =>
        {
          FireworksManager.Instance.ClearFireworks();
          InputManager.Instance.SetContext(previousContext);
        },
        () =>
        {
          InputManager.Instance.SetContext(previousContext);
        }
      );
      // Runs right after the popup is shown; the context stays TextInputGeneral until one of the
      // callbacks restores the saved one.
      InputManager.Instance.SetContext(InputContext.TextInputGeneral);
    }
    
    public async void LoadSelected()
    {
      // With no row selected, LoadSelected does nothing.
      if (_selectedBlueprintButton != null)
      {
        OnLoading?.Invoke();
        Signal.Send(StreamId.UI.SceneTransitioning, string.Empty);
        await FireworksManager.Instance.BlueprintManager.LoadAndSpawnAsync(_selectedBlueprintButton.Data.FilePath, _cancellationToken);
        OnLoadingCompleted?.Invoke();
      }
    }

    public void SaveSelected()
    {
      if (_selectedBlueprintButton != null)
      {
        var previousContext = InputManager.Instance.CurrentContext;
        UINotificationManager.Instance.ShowYesNoModalPopup(
          "Sure you want to overwrite?",
          string.Empty,
          async () =>
          {
            InputManager.Instance.SetContext(previousContext);
            OnLoading?.Invoke();
            Signal.Send(StreamId.UI.SceneTransitioning, string.Empty);
            // Overwriting passes the selected file's name without its extension, which is the same
            // kind of name SaveAs passes from the user's input.
            await FireworksManager.Instance.BlueprintManager.SaveAsAsync(_selectedBlueprintButton.Data.FileNameWithoutExtension, _cancellationToken);
            // The list is rebuilt so the row shows the metadata from the new save.
            await RefreshBlueprintListAsync(_cancellationToken);
            OnLoadingCompleted?.Invoke();
          },
          () =>
          {
            InputManager.Instance.SetContext(previousContext);
          }
        );
        InputManager.Instance.SetContext(InputContext.TextInputGeneral);
      }
    }

    public void SaveAs()
    {
      var previousContext = InputManager.Instance.CurrentContext;
      UINotificationManager.Instance.ShowSaveAsModalPopup(
        "Save as...", "Give your blueprint a name so you can identify it later",
        async fileName =>
        {
          InputManager.Instance.SetContext(previousContext);
          // IsNullOrWhiteSpace also covers null and empty input, so an empty or spaces-only name
          // returns without saving; the input context has already been restored.
          if (string.IsNullOrEmpty(fileName) || string.IsNullOrWhiteSpace(fileName))
          {
            return;
          }
          OnLoading?.Invoke();
          Signal.Send(StreamId.UI.SceneTransitioning, string.Empty);
          await FireworksManager.Instance.BlueprintManager.SaveAsAsync(fileName, _cancellationToken);
          await RefreshBlueprintListAsync(_cancellationToken);
          OnLoadingCompleted?.Invoke();
        },
        () =>
        {
          InputManager.Instance.SetContext(previousContext);
        }
      );
      InputManager.Instance.SetContext(InputContext.TextInputGeneral);
    }
    
    public void DeleteSelectedBlueprint()
    {
      if (_selectedBlueprintButton != null)
      {
        var previousContext = InputManager.Instance.CurrentContext;
        UINotificationManager.Instance.ShowYesNoModalPopup(
          "Delete blueprint",
          "Sure you want to delete the blueprint?",
          async () =>
          {
            FireworksManager.Instance.BlueprintManager.Delete(_selectedBlueprintButton.Data.FilePath);
            // The selection is cleared because the deleted file's row is destroyed by the refresh
            // that follows.
            _selectedBlueprintButton = null;
            await RefreshBlueprintListAsync(_cancellationToken);
            // Unlike the other yes callbacks, this one restores the input context only after the
            // list refresh has finished.
            InputManager.Instance.SetContext(previousContext);
          },
          () =>
          {
            InputManager.Instance.SetContext(previousContext);
          }
        );
        InputManager.Instance.SetContext(InputContext.TextInputGeneral);
      }
    }

    public void OpenBlueprintsFolder()
    {
      FireworksManager.Instance.BlueprintManager.OpenBlueprintsFolder();
    }
  }
}
