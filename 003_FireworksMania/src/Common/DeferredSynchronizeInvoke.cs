/*
 * Runs delegates on the thread that constructed the object. BeginInvoke runs a call at once when
 * it is made on that thread, and otherwise enqueues it. ProcessQueue then drains the queue on the
 * owner thread. Each QueuedCall is its own IAsyncResult: it stores the result or exception and
 * signals a wait handle, which EndInvoke blocks on. A queued call must not be awaited with
 * EndInvoke or Invoke on the owner thread, because only that thread drains the queue.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading;
using UnityEngine;

namespace FireworksMania.Common
{
    /// <summary>
    /// Synchronizing object for callbacks raised on other threads, such as FileSystemWatcher events.
    /// Calls from other threads are queued and run on the thread that created this object when
    /// ProcessQueue is called (from FixedUpdate).
    /// </summary>
    public class DeferredSynchronizeInvoke : ISynchronizeInvoke
    {
        private readonly ConcurrentQueue<QueuedCall> _queue = new ConcurrentQueue<QueuedCall>();
        /// <summary>
        /// Captured at construction, so the object must be created on the thread that is meant to
        /// run the calls.
        /// </summary>
        private readonly int _ownerThreadId = Thread.CurrentThread.ManagedThreadId;

        public bool InvokeRequired => Thread.CurrentThread.ManagedThreadId != _ownerThreadId;

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            var call = new QueuedCall(method, args);
            if (InvokeRequired)
            {
                _queue.Enqueue(call);
            }
            else
            {
                // On the owner thread the call completes before BeginInvoke returns, so a later
                // EndInvoke does not block.
                call.Run(true);
            }

            return call;
        }

        public object EndInvoke(IAsyncResult result)
        {
            var call = (QueuedCall)result;
            // Blocks the calling thread until ProcessQueue has run the call.
            call.AsyncWaitHandle.WaitOne();
            if (call.Exception != null)
            {
                // The stored exception is rethrown to the caller, after ProcessQueue has already
                // logged it.
                throw call.Exception;
            }

            return call.Result;
        }

        public object Invoke(Delegate method, object[] args)
        {
            return EndInvoke(BeginInvoke(method, args));
        }

        public void ProcessQueue()
        {
            // Drains until the queue is empty, including calls enqueued while earlier ones run.
            while (_queue.TryDequeue(out var call))
            {
                call.Run(false);
                if (call.Exception != null)
                {
                    Debug.LogException(call.Exception);
                }
            }
        }

        private class QueuedCall : IAsyncResult
        {
            private readonly Delegate _method;
            private readonly object[] _args;
            /// <summary>
            /// A manual reset event stays signaled, so IsCompleted and every later wait see
            /// completion.
            /// </summary>
            private readonly ManualResetEvent _completed = new ManualResetEvent(false);

            public QueuedCall(Delegate method, object[] args)
            {
                _method = method;
                _args = args;
            }

            public object Result { get; private set; }
            public Exception Exception { get; private set; }
            public object AsyncState => null;
            public WaitHandle AsyncWaitHandle => _completed;
            public bool CompletedSynchronously { get; private set; }
            public bool IsCompleted => _completed.WaitOne(0);

            public void Run(bool synchronously)
            {
                CompletedSynchronously = synchronously;
                try
                {
                    Result = _method.DynamicInvoke(_args);
                }
                catch (Exception ex)
                {
                    // DynamicInvoke wraps the target's exception in a TargetInvocationException,
                    // so the inner one is stored when present.
                    Exception = ex.InnerException ?? ex;
                }
                finally
                {
                    // Signaled in finally so waiting threads are released even when the delegate
                    // throws.
                    _completed.Set();
                }
            }
        }
    }
}
