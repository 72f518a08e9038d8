using FireworksMania.Core.Messaging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using UnityEngine;

namespace FireworksMania.FiringSystem
{

    public class FiringSystemManager : MonoBehaviour
    {
        private readonly ObservableCollection<FiringSystemSequenceItem> _sequenceItems = new ObservableCollection<FiringSystemSequenceItem>();

        private Coroutine _executingSequence;

        private static FiringSystemManager _instance;
        public static FiringSystemManager Instance => _instance;

        public event Action<SequenceCollectionChangedEventArgs> OnSequenceCollectionChanged;
        public event Action<SequenceExecutionStatusChangedEventArgs> OnSequenceExecutionStatusChanged;
        public event Action OnSequenceExecutionStarted;
        public event Action OnSequenceExecutionFinished;  

        void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Debug.LogWarning("Ooops, something is wrong! An instance of {} already exists - ", this);
                Destroy(this.gameObject);
                return;
            }
            else
            {
                _instance = this;
            }

            _sequenceItems.CollectionChanged += SequenceItems_CollectionChanged;
        }

        void Start()
        {

        }

        private void OnDestroy()
        {
            _sequenceItems.CollectionChanged -= SequenceItems_CollectionChanged;
        }

        private void SequenceItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (OnSequenceCollectionChanged == null)
            {
                return;
            }

            SequenceCollectionChangedEventArgs args = new SequenceCollectionChangedEventArgs();
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null && e.NewItems.Count > 0)
                    {
                        args.Action = SequenceCollectionChangedEventArgs.ChangeAction.Add;
                        args.ChangedItem = e.NewItems[0] as FiringSystemSequenceItem;
                        args.Index = e.NewStartingIndex;
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null && e.OldItems.Count > 0)
                    {
                        args.Action = SequenceCollectionChangedEventArgs.ChangeAction.Remove;
                        args.ChangedItem = e.OldItems[0] as FiringSystemSequenceItem;
                        args.Index = e.OldStartingIndex;
                    }
                    break;

                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Reset:
                case NotifyCollectionChangedAction.Replace:
                    args.Action = SequenceCollectionChangedEventArgs.ChangeAction.Update;
                    args.ChangedItem = e.NewItems != null && e.NewItems.Count > 0 ? e.NewItems[0] as FiringSystemSequenceItem : null;
                    args.Index = e.NewStartingIndex;
                    break;
            }


            OnSequenceCollectionChanged?.Invoke(args);
        }

        public void Sort()
        {
            if (_sequenceItems == null || _sequenceItems.Count <= 1)
            {
                return;
            }

            StartCoroutine(SortCoroutine());
        }

        private IEnumerator SortCoroutine()
        {
            List<FiringSystemSequenceItem> sorted = new List<FiringSystemSequenceItem>(_sequenceItems);
            sorted.Sort((a, b) => a.Time.CompareTo(b.Time));

            for (int targetIndex = 0; targetIndex < sorted.Count; targetIndex++)
            {
                var item = sorted[targetIndex];
                var currentIndex = _sequenceItems.IndexOf(item);

                if (currentIndex >= 0 && currentIndex != targetIndex)
                {
                    _sequenceItems.Move(currentIndex, targetIndex);
                    yield return new WaitForSeconds(0.01f);
                }
            }
        }

        public void StartSequence()
        {
            if(_executingSequence != null)
            {
                Debug.LogWarning("Unable to start new test run - as one is already running");
                return;
            }

            _executingSequence = StartCoroutine(ExecuteSequence());
            Debug.Log("Firing sequence started.");
            OnSequenceExecutionStarted?.Invoke();
        }

        public void StopSequence()
        {
            if (_executingSequence != null)
            {
                StopCoroutine(_executingSequence);
                _executingSequence = null;
                Debug.Log("Firing sequence stopped.");
                OnSequenceExecutionFinished?.Invoke();
            }
        }

        private IEnumerator ExecuteSequence()
        {
            yield return ExecuteCountDownSequence();
            yield return ExecuteFiringSequence();
            _executingSequence = null;
        }

        private IEnumerator ExecuteFiringSequence()
        {
            Debug.Log($"Start ExecuteSequence with {_sequenceItems.Count} items");
            float maxTime = _sequenceItems.Count > 0 ? _sequenceItems.Max(item => item.Time) : 0f;
            float pastTime = 0;
            foreach (var item in _sequenceItems.ToList())
            {
                while(pastTime < item.Time)
                {
                    pastTime += Time.deltaTime;
                    OnSequenceExecutionStatusChanged?.Invoke(new SequenceExecutionStatusChangedEventArgs()
                    {
                        State = SequenceExecutionStatusChangedEventArgs.ExecutionStates.Executing,
                        Progress = Mathf.Clamp01(pastTime / maxTime),
                        Time = pastTime
                    });
                    // NOTE: We need to do this check each update to not fire cues early due to TimeScale issues
                    yield return null;
                }

#if !UNITY_SERVER
                Debug.Log($"Firing Module ({item.ModuleIndex}) Cue ({item.CueIndex}) at time {TimeSpan.FromSeconds(item.Time)}");
                Messenger.Broadcast(new MessengerEventFiringSystemControllerSendSignal(item.ModuleIndex, item.CueIndex));

#endif
            }
            Debug.Log("Finish ExecuteSequence");
            OnSequenceExecutionFinished?.Invoke();
        }

        private IEnumerator ExecuteCountDownSequence()
        {
            int countDownSeconds = 5;
            for (int elapsed = 0; elapsed < countDownSeconds; elapsed++)
            {
                var countDown = countDownSeconds - elapsed;
                Debug.Log($"Firing sequence starting in {countDown}...");
                float progress = (float)elapsed / countDownSeconds;
                OnSequenceExecutionStatusChanged?.Invoke(new SequenceExecutionStatusChangedEventArgs()
                {
                     State = SequenceExecutionStatusChangedEventArgs.ExecutionStates.Countdown,
                     Progress = progress,
                     Time = countDownSeconds - elapsed
                });
                yield return new WaitForSeconds(1);
            }

            OnSequenceExecutionStatusChanged?.Invoke(new SequenceExecutionStatusChangedEventArgs()
            {
                State = SequenceExecutionStatusChangedEventArgs.ExecutionStates.Countdown,
                Progress = 1,
                Time = 0
            });
        }

        public void AddNewSequenceItem()
        {
            _sequenceItems.Add(new FiringSystemSequenceItem(1, 1, 0));
        }

        public void RemoveSequenceItem(FiringSystemSequenceItem item)
        {
            if (item != null && _sequenceItems.Contains(item))
            {
                _sequenceItems.Remove(item);
            }
        }

        internal FiringSystemSequenceItem GetSequenceItem(byte moduleIndex, byte cueIndex)
        {
            return _sequenceItems.FirstOrDefault(item => item.ModuleIndex == moduleIndex && item.CueIndex == cueIndex);
        }

        internal FiringSystemSequenceItem SetSequenceItem(byte moduleIndex, byte cueIndex, float time)
        {
            var item = GetSequenceItem(moduleIndex, cueIndex);
            if(item != null)
            {
                item.SetSequenceTime(time);
                return item;
            }
            else
            {
                var newItem = new FiringSystemSequenceItem(moduleIndex, cueIndex, time);
                _sequenceItems.Add(newItem);
                return newItem;
            }
        }

        public struct SequenceCollectionChangedEventArgs
        {
            public ChangeAction Action;
            public FiringSystemSequenceItem ChangedItem;
            public int Index;

            public enum ChangeAction
            {
                Add,
                Remove,
                Update,
            }
        }

        public struct SequenceExecutionStatusChangedEventArgs
        {
            public ExecutionStates State;
            public float Progress;
            public float Time;


            public enum ExecutionStates
            {
                Countdown,
                Executing,
            }
        }
    }
}
