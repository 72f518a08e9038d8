/*
 * Manages two kinds of tooltip UI. Side-panel items are created lazily, one per TooltipMetadata,
 * the first time that metadata raises its static shown or hidden event; they are kept sorted by
 * description and toggled with SetActive. Dynamic items follow a world GameObject: a Messenger
 * event adds or removes one, and items are pooled and reused once hidden. Each frame, every active
 * dynamic item is moved to its object's screen position using the player camera received at local
 * player spawn.
 */
using DG.Tweening;
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using FireworksMania.ScriptableObjects;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace FireworksMania.UI.Tooltips
{ 
    public class TooltipUIController : MonoBehaviour
    {
        [Header("UI Elements")]
        [SerializeField]
        private GameObject _tooltipItemsSideParent;
        [SerializeField]
        private GameObject _tooltipItemsDynamicParent;

        [Header("Prefabs")]
        [SerializeField]
        private TooltipUIItem _tooltipUIItemPrefab;
        [SerializeField]
        private TooltipUIItem _tooltipUIItemDynamicPrefab;

        /// <summary>
        /// One side-panel item per metadata, created on the first show or hide and never removed.
        /// </summary>
        private IDictionary<TooltipMetadata, TooltipUIItem> _tooltipItemSidePanelCache = new Dictionary<TooltipMetadata, TooltipUIItem>();

        /// <summary>
        /// Pool of every dynamic item ever made; an item whose IsShown is false is free for reuse.
        /// </summary>
        private IList<TooltipUIItem> _dynamicTooltipUIItemCache = new List<TooltipUIItem>();
        /// <summary>
        /// Dynamic items in use, keyed by the GameObject they follow, with at most one item per
        /// object.
        /// </summary>
        private IDictionary<GameObject, TooltipUIItem> _activeDynamicToolTips = new Dictionary<GameObject, TooltipUIItem>();

        private Camera _playerCamera;

        private void Awake()
        {
            if (_tooltipItemsSideParent == null)
            {
                Debug.LogError("TooltipItemsSideParent is null - that's not good!", this);
            }

            if (_tooltipItemsDynamicParent == null)
            {
                Debug.LogError("TooltipItemsDynamicParent is null - that's not good!", this);
            }
        }

        private void Start()
        {
            Messenger.AddListener<MessengerEventTooltipDynamic>(OnTooltipDynamicChanged);
            Messenger.AddListener<MessengerEventOwnerPlayerSpawned>(OnOwnerPlayerSpawned);
        }

        private void OnOwnerPlayerSpawned(MessengerEventOwnerPlayerSpawned arg)
        {
            _playerCamera = arg.Player.Camera;

            if (_playerCamera == null)
            {
                Debug.LogError("Missing PlayerCamera - this is not going to work Champ!", this);
            }
        }

        private void OnEnable()
        {
            // These events are static, so subscribing in OnEnable and unsubscribing in OnDisable
            // stops a disabled controller from reacting.
            TooltipMetadata.OnTooltipShown += OnTooltipShown;
            TooltipMetadata.OnTooltipHidden += OnTooltipHidden;
        }

        private void OnDisable()
        {
            TooltipMetadata.OnTooltipShown -= OnTooltipShown;
            TooltipMetadata.OnTooltipHidden -= OnTooltipHidden;
        }

        private void OnTooltipDynamicChanged(MessengerEventTooltipDynamic args)
        {
            if (args.Enabled)
            {
                // If we already have a tooltip for this GameObject, don't add another one
                if(_activeDynamicToolTips.ContainsKey(args.GameObject))
                {
                    return;
                }

                // Reuses the first hidden pool item and makes a new one only when all are showing.
                // The pool therefore grows to the largest number of tooltips shown at once.
                var tooltipUIItem = _dynamicTooltipUIItemCache.FirstOrDefault(x => x.IsShown == false);

                if (tooltipUIItem == null)
                {
                    tooltipUIItem = Instantiate(_tooltipUIItemDynamicPrefab, _tooltipItemsDynamicParent.transform);
                    // The name suffix is set only at creation, so a reused item keeps the name of
                    // the first tooltip it showed.
                    tooltipUIItem.gameObject.name += "-" + args.Tooltip.name;
                    _dynamicTooltipUIItemCache.Add(tooltipUIItem);
                }

                tooltipUIItem.Setup(args.Tooltip, args.CustomText);
                tooltipUIItem.Show();
                _activeDynamicToolTips.Add(args.GameObject, tooltipUIItem);
            }
            else
            {
                // A target that is gone is skipped here. Its entry, if any, is dropped by
                // RemoveTooltipForDestroyedGameObjects on the next Update.
                bool isDestroyedObject = !args.GameObject.OrNull();

                if (isDestroyedObject || !_activeDynamicToolTips.ContainsKey(args.GameObject))
                {
                    return;
                }

                var activeTooltipUIItem = _activeDynamicToolTips[args.GameObject];
                // Hide only shrinks the item and clears IsShown, which returns it to the pool.
                activeTooltipUIItem.Hide();

                _activeDynamicToolTips.Remove(args.GameObject);
            }
        }

        private void OnTooltipShown(TooltipMetadata tooltip)
        {
            UpdateTooltips(tooltip, true);
        }

        private void OnTooltipHidden(TooltipMetadata tooltip)
        {
            UpdateTooltips(tooltip, false);
        }

        private void Update()
        {
            // Destroyed targets are removed first because the position step reads each key's
            // transform.
            RemoveTooltipForDestroyedGameObjects();
            UpdateToolTipUIPositions();
        }

        private void RemoveTooltipForDestroyedGameObjects()
        {
            // Unity's overloaded == makes destroyed objects compare equal to null. The matches are
            // copied to a list because the dictionary cannot be changed while it is being
            // enumerated.
            var destroyedGameObjects = _activeDynamicToolTips.Where(x => x.Key == null).ToList();

            foreach (var kvp in destroyedGameObjects)
            {
                kvp.Value.Hide();
                _activeDynamicToolTips.Remove(kvp);
            }
        }

        private void UpdateToolTipUIPositions()
        {
            foreach (var activePair in _activeDynamicToolTips)
            {
                // The camera's screen-space point is written straight to the item's world position
                // each frame.
                activePair.Value.transform.position = _playerCamera.WorldToScreenPoint(activePair.Key.transform.position);
            }
        }

        private void UpdateTooltips(TooltipMetadata tooltip, bool show)
        {
            TooltipUIItem item = null;

            // Hiding a tooltip that was never shown still creates its item, which is then set
            // inactive. If the side parent is missing, nothing is created and the call does
            // nothing.
            if (!_tooltipItemSidePanelCache.TryGetValue(tooltip, out item) &&
                _tooltipItemsSideParent != null)
            {
                item = Instantiate(_tooltipUIItemPrefab, _tooltipItemsSideParent.transform);
                item.gameObject.name += "-" + tooltip.name;
                item.Setup(tooltip);
                _tooltipItemSidePanelCache.Add(tooltip, item);
                SortToolTipsUIItems();
            }

            if (item != null)
            {
                item.gameObject.SetActive(show);
            }
        }

        private void SortToolTipsUIItems()
        {
            // Runs only when an item is added. Each item's sibling index becomes its place in the
            // sorted order of description strings, so the layout follows that order.
            var toolTipMetaDatas = _tooltipItemSidePanelCache.Keys.OrderBy(x => x.LocalizedDescription.ToString()).ToList();

            for (int i = 0; i < toolTipMetaDatas.Count(); i++)
            {
                _tooltipItemSidePanelCache[toolTipMetaDatas[i]].transform.SetSiblingIndex(i);
            }
        }
    }
}
