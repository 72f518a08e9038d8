/*
 * Mirrors the firing-system manager's sequence list as child rows under _itemContainer, keeping
 * each row's sibling index equal to its item's index in the manager. Add events create and place a
 * row, Remove events destroy the row at the given index, and Update events find the row bound to
 * the changed item, rebind it and move it. The public methods are button targets that only call
 * the manager; rows change here only through the events it raises.
 */
using FireworksMania.FiringSystem;
using FireworksMania.Core.Utilities;
using UnityEngine;

namespace FireworksMania.UI.FiringSystem
{
    public class FiringSystemUIController : MonoBehaviour
    {
        [SerializeField] private FiringSystemSequenceItemUIController _itemPrefab;
        [SerializeField] private Transform _itemContainer;

        private void Awake()
        {
            Preconditions.CheckNotNull(_itemPrefab, this);
            Preconditions.CheckNotNull(_itemContainer, this);
            // Items already in the manager before this subscription get no row from this handler.
            FiringSystemManager.Instance.OnSequenceCollectionChanged += FiringSystemManager_OnSequenceCollectionChanged;
        }

        private void OnDestroy()
        {
            FiringSystemManager.Instance.OnSequenceCollectionChanged -= FiringSystemManager_OnSequenceCollectionChanged;
        }

        private void FiringSystemManager_OnSequenceCollectionChanged(FiringSystemManager.SequenceCollectionChangedEventArgs args)
        {
            if (args.Action == FiringSystemManager.SequenceCollectionChangedEventArgs.ChangeAction.Add)
            {
                FiringSystemSequenceItemUIController firingSystemItem = Instantiate(_itemPrefab, _itemContainer);
                firingSystemItem.Setup(args.ChangedItem);
                firingSystemItem.transform.SetSiblingIndex(args.Index);
            }
            else if (args.Action == FiringSystemManager.SequenceCollectionChangedEventArgs.ChangeAction.Remove)
            {
                // Relies on child order matching the manager's order. Unity destroys at the end of
                // the frame, so the child still counts in childCount and GetChild until then.
                Destroy(_itemContainer.GetChild(args.Index).gameObject);
            }
            else if (args.Action == FiringSystemManager.SequenceCollectionChangedEventArgs.ChangeAction.Update)
            {
                // Find the UI item corresponding to the changed item
                FiringSystemSequenceItemUIController uiItem = null;

                int childCount = _itemContainer.childCount;
                for (int i = 0; i < childCount; i++)
                {
                    // Matched by reference to the bound item, not by position, since the item's
                    // index may have changed.
                    FiringSystemSequenceItemUIController childItem = _itemContainer.GetChild(i).GetComponent<FiringSystemSequenceItemUIController>();
                    if (childItem != null && childItem.SequenceItem == args.ChangedItem)
                    {
                        uiItem = childItem;
                        break;
                    }
                }

                if (uiItem != null)
                {
                    // Refresh the existing UI element to reflect new indices/time
                    uiItem.Setup(args.ChangedItem);

                    // Ensure it stays at the expected index (Index event refers to new absolute index)
                    int targetIndex = Mathf.Clamp(args.Index, 0, _itemContainer.childCount - 1);
                    // Clamped to the last child, so an index past the end still places the row
                    // last.
                    uiItem.transform.SetSiblingIndex(targetIndex);
                }
                else
                {
                    // As a safety net, if the UI item wasn't found, recreate it
                    Debug.LogWarning("Sequence item UI not found for update; creating a new one.");
                    FiringSystemSequenceItemUIController firingSystemItem = Instantiate(_itemPrefab, _itemContainer);
                    firingSystemItem.Setup(args.ChangedItem);
                    int targetIndex = Mathf.Clamp(args.Index, 0, _itemContainer.childCount - 1);
                    // Example: with 4 rows, an index of 7 clamps to 3, the last position.
                    firingSystemItem.transform.SetSiblingIndex(targetIndex);
                }
            }
        }

        public void AddNewSequenceItem()
        {
            // No row is created here; rows come only from the collection event handler.
            FiringSystemManager.Instance.AddNewSequenceItem();
        }

        public void Sort()
        {
            FiringSystemManager.Instance.Sort();
        }

        public void StartSequence()
        {
            FiringSystemManager.Instance.StartSequence();
        }

        public void StopSequence()
        {
            FiringSystemManager.Instance.StopSequence();
        }
    }
}
