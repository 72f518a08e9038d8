/*
 * Keeps a toggle group of map buttons in step with the maps ModManager reports, and exposes the
 * chosen one as SelectedMap. Buttons come from an object pool. Live ones sit under the toggle
 * group and pooled ones sit inactive under a separate container, so child lookups on the toggle
 * group yield exactly the shown buttons. RefreshAsync runs a coroutine that releases buttons for
 * vanished maps and takes new ones for new maps, showing a loading panel meanwhile.
 * SetPreSelectedMapName only finds buttons that a refresh has already created.
 */
using System.Collections;
using System.Linq;
using Cysharp.Threading.Tasks;
using Doozy.Runtime.UIManager.Components;
using FireworksMania.Core.Utilities;
using FireworksMania.Modding;
using UnityEngine;
using UnityEngine.Pool;

namespace FireworksMania.UI.Host
{
    public class MapListUIController : MonoBehaviour
    {
        [SerializeField]
        private MapSelectionButton _mapSelectButtonPrefab;

        [SerializeField]
        private UIToggleGroup _mapButtonToggleGroup;

        [SerializeField]
        private GameObject _mapButtonObjectPoolContainer;

        [SerializeField]
        private GameObject _mapUIElementsPanel;

        [SerializeField]
        private GameObject _mapLoadingPanel;

        /// <summary>
        /// Recomputed on every read from the toggle group's current state; null when no toggle is
        /// on.
        /// </summary>
        public MapData SelectedMap => GetSelectedMap();

        /// <summary>
        /// Blocks overlapping refreshes; it is cleared only at the very end of InternalRefresh.
        /// </summary>
        private bool _isRefreshing;

        private ObjectPool<MapSelectionButton> _mapsSelectionItemPool;
        private const int ObjectPoolDefaultCapacity = 20;

        private void Awake()
        {
            Preconditions.CheckNotNull(_mapSelectButtonPrefab, this);
            Preconditions.CheckNotNull(_mapButtonToggleGroup, this);
            Preconditions.CheckNotNull(_mapButtonObjectPoolContainer, this);
            Preconditions.CheckNotNull(_mapUIElementsPanel, this);
            Preconditions.CheckNotNull(_mapLoadingPanel, this);

            InitializeObjectPool();
        }

        private void InitializeObjectPool()
        {
            // collectionCheck makes a second release of the same button throw. Once 200 buttons
            // are pooled, further releases destroy the button through actionOnDestroy instead of
            // keeping it.
            _mapsSelectionItemPool = new ObjectPool<MapSelectionButton>(
                createFunc: () =>
                {
                    // New buttons start inactive under the pool container, matching the state of a
                    // released one.
                    var mapSelectionButton =  Instantiate(_mapSelectButtonPrefab, _mapButtonObjectPoolContainer.transform);
                    mapSelectionButton.gameObject.SetActive(false);
                    return mapSelectionButton.GetComponent<MapSelectionButton>();
                },
                actionOnGet: modItemToGet =>
                {
                    // Joining the group and moving under its transform is what lets the
                    // GetComponentsInChildren lookups count the button as shown.
                    modItemToGet.Toggle.AddToToggleGroup(_mapButtonToggleGroup);
                    modItemToGet.transform.SetParent(_mapButtonToggleGroup.transform);
                    modItemToGet.gameObject.SetActive(true);
                },
                actionOnRelease: modItemToRelease =>
                {
                    // Reverses actionOnGet, so a released button leaves the group and no longer
                    // appears in those lookups.
                    modItemToRelease.Toggle.RemoveFromToggleGroup();
                    modItemToRelease.transform.SetParent(_mapButtonObjectPoolContainer.transform);
                    modItemToRelease.gameObject.SetActive(false);
                },
                actionOnDestroy: modItemToDestroy => { Destroy(modItemToDestroy.gameObject); },
                collectionCheck: true,
                defaultCapacity: ObjectPoolDefaultCapacity,
                maxSize: 200);

            // instantiate the default capacity up front instead of on map refresh
            var instances = new System.Collections.Generic.List<MapSelectionButton>();
            // All 20 are taken before any is released. Releasing inside this loop would hand the
            // same instance back each time instead of creating 20.
            for (var i = 0; i < ObjectPoolDefaultCapacity; i++)
            {
                instances.Add(_mapsSelectionItemPool.Get());
            }
            foreach (var instance in instances)
            {
                _mapsSelectionItemPool.Release(instance);
            }
        }

        public async UniTask RefreshAsync()
        {
            // A second call returns immediately without waiting for the running refresh to finish.
            if (_isRefreshing)
            {
                Debug.LogWarning("MapSelectionUIManager Refresh already running - can't start a new one!");
                return;
            }
            _isRefreshing = true;

            _mapUIElementsPanel.SetActive(false);
            _mapLoadingPanel.SetActive(true);

            await InternalRefresh().ToUniTask();
        }

        private IEnumerator InternalRefresh()
        {
            // ModManager's refresh coroutine is awaited first, so MapDataItems is current when it
            // is read below.
            yield return ModManager.Instance.RefreshMapModDataItems();
            var foundMaps = ModManager.Instance.MapDataItems.Select(x => x.GetMapIdentifier()).ToHashSet();

            var existingMaps = _mapButtonToggleGroup.GetComponentsInChildren<MapSelectionButton>();
            // For example, with buttons shown for A and B and found maps B and C, A is released
            // here, C gets a button below, and B is kept.
            foreach (var existingMap in existingMaps)
            {
                if (foundMaps.Contains(existingMap.MapData.GetMapIdentifier()) == false)
                {
                    // Remove
                    _mapsSelectionItemPool.Release(existingMap);
                }
            }

            // Queried again after the releases; released buttons now live under the pool container
            // and are not returned.
            var alreadyExistingMaps = _mapButtonToggleGroup.GetComponentsInChildren<MapSelectionButton>()
                .Select(x => x.MapData.GetMapIdentifier()).ToHashSet();
            foreach (var foundMap in ModManager.Instance.MapDataItems)
            {
                if (alreadyExistingMaps.Contains(foundMap.GetMapIdentifier()))
                {
                    // Do nothing
                }
                else
                {
                    // Setup runs after Get, so the button is already parented and active when its
                    // contents are filled.
                    _mapsSelectionItemPool.Get().Setup(foundMap);
                }
            }

            _mapUIElementsPanel.SetActive(true);
            _mapLoadingPanel.SetActive(false);
            _isRefreshing = false;
        }

        private MapData GetSelectedMap()
        {
            if (_mapButtonToggleGroup.firstToggleOn.OrNull() != null)
            {
                var selectedButton = _mapButtonToggleGroup.firstToggleOn.GetComponent<MapSelectionButton>();
                if (selectedButton.OrNull() != null)
                {
                    return selectedButton.MapData;
                }
            }

            return null;
        }

        /// <summary>
        /// Every button whose map identifier equals the given string exactly is switched on. With
        /// no match, the current selection is left unchanged.
        /// </summary>
        public void SetPreSelectedMapName(string mapName)
        {
            var mapButtons = _mapButtonToggleGroup.GetComponentsInChildren<MapSelectionButton>();
            foreach (var mapButton in mapButtons)
            {
                if (mapButton.MapData.GetMapIdentifier() == mapName)
                {
                    mapButton.Toggle.isOn = true;
                }
            }
        }
    }
}
