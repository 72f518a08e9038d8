// Stand-in for Unity's coroutine and yield-instruction types (Coroutine, WaitForSeconds, WaitUntil, AsyncOperation, ...), run by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    // As Unity's: the wait starts at its first keepWaiting check and resets when it completes, so a reused instance waits its full time each pass.
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_End = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_End < 0f) m_End = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_End;
                if (!wait) Reset();
                return wait;
            }
        }

        public override void Reset() { m_End = -1f; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool m_IsDone;
        private Action<AsyncOperation> m_Completed;

        public bool isDone => m_IsDone;
        public float progress { get; internal set; }
        /// <summary>
        /// Nothing here reads this flag; Complete still sets progress to 1 and isDone to true when
        /// it is false, unlike Unity, where progress stops at 0.9 and isDone stays false until it
        /// is set back to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// Only stored; nothing in this stub orders operations by it, unlike Unity, where it sets
        /// the order in which queued async operations run.
        /// </summary>
        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add { if (m_IsDone) value(this); else m_Completed += value; }
            remove => m_Completed -= value;
        }

        /// <summary>Stand-in only: finishes the operation and raises completed.</summary>
        public void Complete()
        {
            if (m_IsDone) return;
            progress = 1f;
            m_IsDone = true;
            m_Completed?.Invoke(this);
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset => m_Asset;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        private Func<bool> m_Wait;
        private int m_WaitPhase;   // 0: next Update phase, 1: end of frame, 2: fixed update
        private int m_ReadyFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Root = routine;
            m_Stack.Push(routine);
            EngineLoop.s_Coroutines.Add(this);
        }

        internal void Stop()
        {
            m_Done = true;
            m_Owner?.m_Coroutines.Remove(this);
        }

        internal bool WantsPhase(int phase) => !m_Done && m_WaitPhase == phase && Time.frameCount >= m_ReadyFrame && (m_Wait == null || m_Wait());

        /// <summary>Runs the routine until its next yield, and records what it waits for.</summary>
        internal void Advance()
        {
            while (!m_Done)
            {
                if (m_Owner != null && (!m_Owner || !m_Owner.gameObject.activeInHierarchy))
                {
                    Stop();
                    return;
                }
                IEnumerator top = m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (!moved)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0)
                    {
                        Stop();
                        return;
                    }
                    continue;
                }
                if (top is CustomYieldInstruction)
                {
                    Wait(null, 0, Time.frameCount + 1);
                    return;
                }
                object current = top.Current;
                switch (current)
                {
                    case IEnumerator nested:
                        m_Stack.Push(nested);
                        continue;
                    case WaitForSeconds seconds:
                        float end = Time.time + seconds.m_Seconds;
                        Wait(() => Time.time >= end, 0, Time.frameCount + 1);
                        return;
                    case WaitForEndOfFrame _:
                        Wait(null, 1, Time.frameCount);
                        return;
                    case WaitForFixedUpdate _:
                        Wait(null, 2, Time.frameCount + 1);
                        return;
                    case Coroutine other:
                        Wait(() => other.m_Done, 0, Time.frameCount + 1);
                        return;
                    case AsyncOperation operation:
                        Wait(() => operation.isDone, 0, Time.frameCount + 1);
                        return;
                    default:
                        Wait(null, 0, Time.frameCount + 1);
                        return;
                }
            }
        }

        private void Wait(Func<bool> condition, int phase, int readyFrame)
        {
            m_Wait = condition;
            m_WaitPhase = phase;
            m_ReadyFrame = readyFrame;
        }
    }
}
