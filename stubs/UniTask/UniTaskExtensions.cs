// Stand-in for UniTask's extensions (coroutine/AsyncOperation bridges, Forget, destroy tokens, DOTween await): run on the engine stand-in's loop.
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        /// <summary>Runs the coroutine on a hidden runner object of its own.</summary>
        public static UniTask ToUniTask(this IEnumerator enumerator) => enumerator.ToUniTask(CoroutineRunner.Instance);

        /// <summary>Runs the coroutine with <paramref name="coroutineRunner"/>.StartCoroutine; completes when it ends, faults when it throws.</summary>
        public static UniTask ToUniTask(this IEnumerator enumerator, MonoBehaviour coroutineRunner)
        {
            var source = new TaskCompletionSource();
            coroutineRunner.StartCoroutine(RunAndSignal(enumerator, source));
            return new UniTask(source.Task);
        }

        public static UniTask ToUniTask(this AsyncOperation asyncOperation)
        {
            return asyncOperation.isDone ? default : UniTask.WaitFrames(() => asyncOperation.isDone, default);
        }

        public static UniTask.Awaiter GetAwaiter(this AsyncOperation asyncOperation) => asyncOperation.ToUniTask().GetAwaiter();

        public static UniTask.Awaiter GetAwaiter(this IEnumerator enumerator) => enumerator.ToUniTask().GetAwaiter();

        /// <summary>A coroutine that waits for the task; a fault is logged.</summary>
        public static IEnumerator ToCoroutine(this UniTask task)
        {
            Task inner = task.AsTask();
            while (!inner.IsCompleted)
            {
                yield return null;
            }
            if (inner.IsFaulted)
            {
                Debug.LogException(inner.Exception.InnerException);
            }
        }

        /// <summary>True when the task was cancelled, instead of throwing.</summary>
        public static async UniTask<bool> SuppressCancellationThrow(this UniTask task)
        {
            try
            {
                await task;
                return false;
            }
            catch (OperationCanceledException)
            {
                return true;
            }
        }

        /// <summary>Lets the task run on; a fault is logged.</summary>
        public static void Forget(this UniTask task) => LogFault(task.AsTask());

        public static void Forget<T>(this UniTask<T> task) => LogFault(task.AsTask());

        /// <summary>A token cancelled once the component is destroyed (checked each frame).</summary>
        public static CancellationToken GetCancellationTokenOnDestroy(this Component component)
        {
            var source = new CancellationTokenSource();
            if (component == null)
            {
                source.Cancel();
                return source.Token;
            }
            EngineLoop.AddFrameCallback(() =>
            {
                if (component != null)
                {
                    return true;
                }
                source.Cancel();
                return false;
            });
            return source.Token;
        }

        /// <summary>Tweens complete when created, so this ends at once (cancelled if the token is).</summary>
        public static UniTask WithCancellation(this Tween tween, CancellationToken cancellationToken)
        {
            return cancellationToken.IsCancellationRequested ? UniTask.FromCanceled(cancellationToken) : default;
        }

        private static void LogFault(Task task)
        {
            task.ContinueWith(t => Debug.LogException(t.Exception.InnerException), CancellationToken.None,
                TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        private static IEnumerator RunAndSignal(IEnumerator enumerator, TaskCompletionSource source)
        {
            while (true)
            {
                object current;
                try
                {
                    if (!enumerator.MoveNext())
                    {
                        break;
                    }
                    current = enumerator.Current;
                }
                catch (Exception ex)
                {
                    source.TrySetException(ex);
                    yield break;
                }
                yield return current;
            }
            source.TrySetResult();
        }

        /// <summary>Hosts the coroutines of ToUniTask() that name no runner.</summary>
        private sealed class CoroutineRunner : MonoBehaviour
        {
            private static CoroutineRunner _instance;

            public static CoroutineRunner Instance
            {
                get
                {
                    if (_instance == null)
                    {
                        var gameObject = new GameObject("UniTask Coroutine Runner");
                        DontDestroyOnLoad(gameObject);
                        _instance = gameObject.AddComponent<CoroutineRunner>();
                    }
                    return _instance;
                }
            }
        }
    }
}
