// Stand-in for Cysharp's UniTask (Cysharp.Threading.Tasks.UniTask): an awaitable over Task whose frame waits run on the engine stand-in's loop.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// The engine's player loop has many timings, such as FixedUpdate and PostLateUpdate. This stub
    /// has only Update, because every wait here runs on the one frame callback of EngineLoop.
    /// </summary>
    public enum PlayerLoopTiming
    {
        Update
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        /// <summary>
        /// Because a Task backs it, a UniTask here can be awaited more than once and always gives
        /// the same outcome. The package allows a UniTask to be awaited only once.
        /// </summary>
        private readonly Task _task;

        public UniTask(Task task)
        {
            _task = task;
        }

        public Task AsTask() => _task ?? Task.CompletedTask;

        public Awaiter GetAwaiter() => new Awaiter(AsTask());

        /// <summary>Completes on the next frame.</summary>
        public static UniTask Yield(CancellationToken cancellationToken = default)
        {
            int frame = Time.frameCount;
            return WaitFrames(() => Time.frameCount != frame, cancellationToken);
        }

        public static UniTask NextFrame(CancellationToken cancellationToken = default) => Yield(cancellationToken);

        /// <summary>Every frame runs a physics step, so the next frame has passed one.</summary>
        public static UniTask WaitForFixedUpdate(CancellationToken cancellationToken = default) => Yield(cancellationToken);

        /// <summary>Counts frame time from the next frame on until the delay has passed.</summary>
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            int frame = Time.frameCount;
            float elapsed = 0f;
            return WaitFrames(() =>
            {
                if (Time.frameCount == frame)
                {
                    return false;
                }
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                return elapsed * 1000f >= millisecondsDelay;
            }, cancellationToken);
        }

        /// <summary>
        /// The timing argument of WaitUntil and WaitWhile, and delayTiming of Delay, are ignored
        /// here: every check runs once a frame on EngineLoop. The package runs each check at the
        /// player-loop timing it names.
        /// </summary>
        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            return WaitFrames(predicate, cancellationToken);
        }

        public static UniTask WaitWhile(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            return WaitFrames(() => !predicate(), cancellationToken);
        }

        public static async UniTask RunOnThreadPool(Action action, bool configureAwait = true, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await Task.Run(action, cancellationToken).ConfigureAwait(false);
            if (configureAwait)
            {
                await SwitchToMainThread(cancellationToken);
            }
        }

        public static async UniTask<T> RunOnThreadPool<T>(Func<T> func, bool configureAwait = true, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            T result = await Task.Run(func, cancellationToken).ConfigureAwait(false);
            if (configureAwait)
            {
                await SwitchToMainThread(cancellationToken);
            }
            return result;
        }

        /// <summary>Continues on the engine loop's main thread (at once when already there).</summary>
        public static SwitchToMainThreadAwaitable SwitchToMainThread(CancellationToken cancellationToken = default) => new SwitchToMainThreadAwaitable(cancellationToken);

        /// <summary>
        /// Like UniTask, a continuation runs on the thread that completes the task (frame waits
        /// complete on the main loop), capturing no context.
        /// </summary>
        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly Task _task;

            public Awaiter(Task task)
            {
                _task = task;
            }

            public bool IsCompleted => _task.IsCompleted;

            public void GetResult() => _task.GetAwaiter().GetResult();

            public void OnCompleted(Action continuation) => ContinueInline(_task, continuation);

            public void UnsafeOnCompleted(Action continuation) => ContinueInline(_task, continuation);
        }

        internal static void ContinueInline(Task task, Action continuation)
        {
            task.ContinueWith(_ => continuation(), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        internal static UniTask FromCanceled(CancellationToken cancellationToken) => new UniTask(Task.FromCanceled(cancellationToken));

        /// <summary>Checks <paramref name="done"/> once a frame on the engine loop and completes when it holds.</summary>
        internal static UniTask WaitFrames(Func<bool> done, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return FromCanceled(cancellationToken);
            }
            var source = new TaskCompletionSource();
            EngineLoop.AddFrameCallback(() =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    source.TrySetCanceled(cancellationToken);
                    return false;
                }
                try
                {
                    if (!done())
                    {
                        return true;
                    }
                    source.TrySetResult();
                }
                catch (Exception ex)
                {
                    source.TrySetException(ex);
                }
                return false;
            });
            return new UniTask(source.Task);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Task<T> _task;

        public UniTask(Task<T> task)
        {
            _task = task;
        }

        public Task<T> AsTask() => _task ?? Task.FromResult(default(T));

        public Awaiter GetAwaiter() => new Awaiter(AsTask());

        /// <summary>Continues on the thread that completes the task, without capturing a context.</summary>
        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly Task<T> _task;

            public Awaiter(Task<T> task)
            {
                _task = task;
            }

            public bool IsCompleted => _task.IsCompleted;

            public T GetResult() => _task.GetAwaiter().GetResult();

            public void OnCompleted(Action continuation) => UniTask.ContinueInline(_task, continuation);

            public void UnsafeOnCompleted(Action continuation) => UniTask.ContinueInline(_task, continuation);
        }
    }

    /// <summary>Awaiting it continues on the main loop: the continuation itself is posted to EngineLoop.Context.</summary>
    public readonly struct SwitchToMainThreadAwaitable : ICriticalNotifyCompletion
    {
        private readonly CancellationToken _cancellationToken;

        public SwitchToMainThreadAwaitable(CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
        }

        public SwitchToMainThreadAwaitable GetAwaiter() => this;

        public bool IsCompleted => SynchronizationContext.Current == EngineLoop.Context;

        public void GetResult() => _cancellationToken.ThrowIfCancellationRequested();

        public void OnCompleted(Action continuation) => EngineLoop.Context.Post(_ => continuation(), null);

        public void UnsafeOnCompleted(Action continuation) => EngineLoop.Context.Post(_ => continuation(), null);
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private AsyncTaskMethodBuilder _builder;

        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { _builder = AsyncTaskMethodBuilder.Create() };

        public UniTask Task => new UniTask(_builder.Task);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => _builder.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => _builder.SetStateMachine(stateMachine);

        public void SetResult() => _builder.SetResult();

        public void SetException(Exception exception) => _builder.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => _builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => _builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private AsyncTaskMethodBuilder<T> _builder;

        public static AsyncUniTaskMethodBuilder<T> Create() => new AsyncUniTaskMethodBuilder<T> { _builder = AsyncTaskMethodBuilder<T>.Create() };

        public UniTask<T> Task => new UniTask<T>(_builder.Task);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => _builder.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => _builder.SetStateMachine(stateMachine);

        public void SetResult(T result) => _builder.SetResult(result);

        public void SetException(Exception exception) => _builder.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => _builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => _builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}
