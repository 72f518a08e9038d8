/*
 * Keeps the host's list of subscribed, non-map mods as checkable rows and shows how many are
 * checked. Rows come from an ObjectPool that is pre-filled in Awake. Taking a row moves it under
 * the visible container and hooks it to the count refresh; releasing moves it back and unhooks it.
 * Refresh starts a coroutine that fetches profiles from mod.io, releases rows for mods no longer
 * subscribed, adds rows for new ones and sorts them by name. The active children of the visible
 * container define which rows exist, so every method re-queries them instead of keeping a list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Pool;
using ModIO;
using FireworksMania.Core.Utilities;
using FireworksMania.Modding;

namespace FireworksMania.UI.Host
{
    public class ModSelectionUIController : MonoBehaviour
    {
        [SerializeField]
        private GameObject _modListItemPrefab;

        [SerializeField]
        private GameObject _modListItemContainer;

        [SerializeField]
        private GameObject _modListItemObjectPoolContainer;

        [SerializeField]
        private TextMeshProUGUI _modCountLabel;

        /// <summary>
        /// True from the mod.io request until its success or error callback runs; the coroutine
        /// polls it to wait for the async result.
        /// </summary>
        private bool _isRefreshingModProfiles;

        private List<ModProfile> _modProfiles = new List<ModProfile>();
        /// <summary>
        /// Holds ids applied through the SelectedModIds setter and is used to check rows created
        /// later. Toggling a row by hand does not change it.
        /// </summary>
        private HashSet<int> _selectedModIds = new HashSet<int>();

        /// <summary>
        /// Non-null while a refresh coroutine runs, which makes Refresh reject overlapping calls.
        /// </summary>
        private Coroutine _currentRunningCoroutine;

        private ObjectPool<ModSelectionItemUIController> _modSelectionItemPool;

        private const int ObjectPoolDefaultCapacity = 300;

        private void Awake()
        {
            Preconditions.CheckNotNull(_modListItemPrefab, this);
            Preconditions.CheckNotNull(_modListItemContainer, this);
            Preconditions.CheckNotNull(_modListItemObjectPoolContainer, this);
            Preconditions.CheckNotNull(_modCountLabel, this);

            InitializeObjectPool();
        }

        private void InitializeObjectPool()
        {
            // collectionCheck is on, with default capacity 300 and max size 500. Once 500 inactive
            // rows are held, further releases go to the destroy callback.
            _modSelectionItemPool = new ObjectPool<ModSelectionItemUIController>(
                () =>
                {
                    GameObject instantiatedPrefab = Instantiate(_modListItemPrefab, _modListItemObjectPoolContainer.transform);
                    instantiatedPrefab.gameObject.SetActive(false);

                    return instantiatedPrefab.GetComponent<ModSelectionItemUIController>();
                },
                modItemToGet =>
                {
                    modItemToGet.transform.SetParent(_modListItemContainer.transform);
                    modItemToGet.OnIsCheckedChanged += ModSelectionItem_OnIsCheckedChanged;
                    modItemToGet.gameObject.SetActive(true);
                },
                modItemToRelease =>
                {
                    modItemToRelease.transform.SetParent(_modListItemObjectPoolContainer.transform);
                    modItemToRelease.OnIsCheckedChanged -= ModSelectionItem_OnIsCheckedChanged;
                    modItemToRelease.gameObject.SetActive(false);
                },
                modItemToDestroy =>
                {
                    Destroy(modItemToDestroy.gameObject);
                }, true, ObjectPoolDefaultCapacity, 500);

            // Taking 300 rows and then releasing them all creates them up front, so later
            // refreshes reuse inactive rows instead of instantiating while building the list.
            List<ModSelectionItemUIController> instances = new List<ModSelectionItemUIController>();
            for (int i = 0; i < ObjectPoolDefaultCapacity; i++)
            {
                instances.Add(_modSelectionItemPool.Get());
            }

            foreach(ModSelectionItemUIController instance in instances)
            {
                _modSelectionItemPool.Release(instance);
            }
        }

        public void Refresh()
        {
            if(_currentRunningCoroutine != null)
            {
                Debug.LogWarning("ModSelectionUIController Refresh Coroutine already running - can't start a new one!");
                return;
            }

            _currentRunningCoroutine = StartCoroutine(RefreshModProfileList());
        }

        private IEnumerator RefreshModProfileList()
        {
            if (_isRefreshingModProfiles)
            {
                // A fetch is still pending. This happens when OnDisable stopped an earlier
                // coroutine before its callback ran. This run waits for that fetch and exits
                // without rebuilding the rows.
                yield return new WaitWhile(() => _isRefreshingModProfiles);
                _currentRunningCoroutine = null;
                yield break;
            }

            _isRefreshingModProfiles = true;
            ModIO.ModManager.GetModProfiles(LocalUser.SubscribedModIds,
                (modProfiles) =>
                {
                    // Cleared only on success. After an error the previous profile list stays, and
                    // the rows are rebuilt from it.
                    _modProfiles.Clear();
                    foreach (ModProfile modProfile in modProfiles)
                    {
                        if (modProfile == null)
                        {
                            Debug.LogError("Unable to refresh mod profile as it's null", this);
                            continue;
                        }

                        if(modProfile.IsMapMod())
                        {
                            continue;
                        }

                        _modProfiles.Add(modProfile);
                    }

                    _isRefreshingModProfiles = false;
                },
                (webRequestError) =>
                {
                    Debug.LogError(webRequestError);
                    _isRefreshingModProfiles = false;
                });

            yield return new WaitWhile(() => _isRefreshingModProfiles);

            // Rows whose mod id is not in the fetched set go back to the pool.
            var profileIdSet = _modProfiles.Select(x => x.id).ToHashSet();
            foreach (ModSelectionItemUIController existingModColumn in GetCurrentModSelectionItems())
            {
                if (!profileIdSet.Contains(existingModColumn.ModId))
                {
                    _modSelectionItemPool.Release(existingModColumn);
                }
            }

            // Queried after the releases, so only surviving rows count. New rows take their check
            // state from _selectedModIds, while surviving rows keep theirs.
            HashSet<int> existingUIModIds = GetCurrentModSelectionItems().Select(x => x.ModId).ToHashSet();
            foreach(ModProfile modProfile in _modProfiles.OrderBy(x => x.name))
            {
                if(!existingUIModIds.Contains(modProfile.id))
                {
                    ModSelectionItemUIController instance = _modSelectionItemPool.Get();
                    instance.Setup(modProfile);
                    instance.IsChecked = _selectedModIds.Contains(modProfile.id);
                }
            }

            // New rows land at the end of the container, so all rows are sorted by label and given
            // matching sibling indices. For example, existing B plus new A and C becomes A, B, C.
            List<ModSelectionItemUIController> modItems = GetCurrentModSelectionItems().OrderBy(x => x.Label).ToList();
            for(int i = 0; i < modItems.Count(); i++)
            {
                modItems[i].transform.SetSiblingIndex(i);
            }

            RefreshModCountUI();

            _currentRunningCoroutine = null;
        }

        private void OnDisable()
        {
            // Disabling stops the refresh coroutine, so the next Refresh may start a new one
            _currentRunningCoroutine = null;
        }

        public void ClearAllSelection()
        {
            foreach (ModSelectionItemUIController modSelectionItem in GetCurrentModSelectionItems())
            {
                modSelectionItem.IsChecked = false;
            }

            RefreshModCountUI();
        }

        public void SelectAllSelection()
        {
            foreach (ModSelectionItemUIController modSelectionItem in GetCurrentModSelectionItems())
            {
                modSelectionItem.IsChecked = true;
            }

            RefreshModCountUI();
        }

        public IEnumerable<int> SelectedModIds
        {
            // Evaluated lazily, so the ids reflect the rows at the moment the caller enumerates
            // them.
            get => GetCurrentModSelectionItems().Where(x => x.IsChecked).Select(x => x.ModId);
            set
            {
                // Stored so that rows created by a later Refresh are also checked when their id is
                // in the set.
                _selectedModIds = value.ToHashSet();
                foreach (ModSelectionItemUIController modSelectionItem in GetCurrentModSelectionItems())
                {
                    modSelectionItem.IsChecked = _selectedModIds.Contains(modSelectionItem.ModId);
                }
            }
        }

        private void ModSelectionItem_OnIsCheckedChanged(bool isChecked)
        {
            RefreshModCountUI();
        }

        private void RefreshModCountUI()
        {
            var modSelectionItems = GetCurrentModSelectionItems();

            // Shows checked over total; for example, 3 of 10 rows checked gives "(3/10)".
            _modCountLabel.text =
                $"({modSelectionItems.Count(x => x.IsChecked)}/{modSelectionItems.Count()})";
        }

        private IEnumerable<ModSelectionItemUIController> GetCurrentModSelectionItems()
        {
            // GetComponentsInChildren skips inactive objects, and released rows sit inactive under
            // the pool container, so this returns only the rows now in the list.
            return _modListItemContainer.GetComponentsInChildren<ModSelectionItemUIController>();
        }
    }
}
