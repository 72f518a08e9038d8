/*
 * Builds the list of blueprint rows. PopulateAsync removes the existing rows, then handles each
 * file path in turn: it loads the file's metadata, creates a row from the prefab under the
 * container, fills the row and adds it to the container's UIToggleGroup. It waits one frame
 * between rows. When any toggle in the group fires, the row component on that toggle is passed to
 * OnSelected, which the owning panel listens to. A file whose metadata fails to load is logged and
 * skipped, while cancellation is rethrown and stops the whole fill.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using FireworksMania.Common;
using FireworksMania.Core.Persistence;
using Doozy.Runtime.UIManager.Components;
using UnityEngine;
using FireworksMania.Core.Utilities;
using Debug = UnityEngine.Debug;

namespace FireworksMania.UI.Inventory
{
  public class BlueprintsFileListUIController : MonoBehaviour
  {
    [Header("Common")]
    [SerializeField]
    private GameObject _blueprintItemsContainer;

    [SerializeField]
    private GameObject _loadingIndicator;
    
    [Header("Prefabs")]
    [SerializeField]
    private BlueprintListItemUIController _blueprintListItemButtonPrefab;

    /// <summary>
    /// Holds the rows created by PopulateAsync; it is emptied together with the container's
    /// children.
    /// </summary>
    private List<BlueprintListItemUIController> _buttons = new List<BlueprintListItemUIController>();

    public event Action<BlueprintListItemUIController> OnSelected;

    private UIToggleGroup _toggleGroup;
    
    private void Awake()
    {
      _blueprintItemsContainer.CheckNotNull(this);
      _loadingIndicator.CheckNotNull(this);
      _blueprintListItemButtonPrefab.CheckNotNull(this);
      _blueprintItemsContainer.CheckNotNull(this);

      // The toggle group must sit on the items container itself; every created row joins it.
      _toggleGroup = _blueprintItemsContainer.GetComponent<UIToggleGroup>();
      _toggleGroup.CheckNotNull(this);
      _toggleGroup.OnToggleTriggeredCallback.AddListener(toggle =>
      {
        var button = toggle.GetComponent<BlueprintListItemUIController>();
        // A toggle that has no row component does not raise OnSelected.
        if (button.OrNull() != null)
        {
          OnSelected?.Invoke(button);
        }
      });

      _loadingIndicator.SetActive(false);
    }

    public async UniTask PopulateAsync(string[] blueprintFilePaths, CancellationToken token)
    {
      ShowLoading();
      ClearFileList();
      // Unity's Destroy takes effect at the end of the frame, so waiting one frame lets the old
      // rows disappear before new ones are added.
      await UniTask.NextFrame(token);
      foreach (var blueprintFilePath in blueprintFilePaths)
      {
        try
        {
          token.ThrowIfCancellationRequested();
          SaveableBlueprintMetaData metaData = await FireworksManager.Instance.BlueprintManager.LoadBlueprintMetaDataAsync(blueprintFilePath, token);
          token.ThrowIfCancellationRequested();
          var buttonData = new BlueprintListItemUIController.BlueprintButtonData(blueprintFilePath, metaData.Description, metaData.Author, metaData.ModifiedUtc, metaData.GameVersion, metaData.Map);
          var button = Instantiate(_blueprintListItemButtonPrefab, _blueprintItemsContainer.transform);
          button.Populate(buttonData);
          button.GetComponent<UIToggle>().AddToToggleGroup(_toggleGroup);
          _buttons.Add(button);
          // Adding one row per frame spreads the work out: 30 files take at least 30 frames.
          await UniTask.NextFrame(token);
          token.ThrowIfCancellationRequested();
        }
        catch (OperationCanceledException)
        {
          throw;
        }
        catch (Exception e)
        {
          // The file path is wrapped into the logged exception, and the loop moves on to the next
          // file.
          Debug.LogException(new Exception($"Failed to load blueprint file '{blueprintFilePath}'", e));
        }
      }
      // Reached only when the loop completes, because a cancellation exits the method before this
      // line.
      HideLoading();
    }

    private void ClearFileList()
    {
      _buttons.Clear();
      // Every child of the container is destroyed, not only the rows tracked in _buttons.
      foreach (Transform child in _blueprintItemsContainer.transform)
      {
        Destroy(child.gameObject);
      }
    }
    
    public void ShowLoading()
    {
      _loadingIndicator.SetActive(true);
    }

    public void HideLoading()
    {
      _loadingIndicator.SetActive(false);
    }
  }
}
