// Engine stand-in internals: the frame loop that the host (stubs/Player) and the tests drive, the main-thread SynchronizationContext,
// and the MonoBehaviour life cycle (Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy) found by reflection, with the trigger messages after FixedUpdate.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal sealed class InvokeEntry
        {
            public string MethodName;
            public float Time;
            public float RepeatRate;
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            internal readonly ConcurrentQueue<(SendOrPostCallback, object)> Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => Queue.Enqueue((d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Current == this)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        private static readonly MainThreadContext s_Context = new MainThreadContext();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static List<Func<bool>> s_FrameCallbacks = new List<Func<bool>>();
        private static readonly object s_FrameCallbacksLock = new object();
        private static readonly List<(Object obj, float time)> s_PendingDestroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Set by Application.Quit; the host stops its loop when it is set.</summary>
        public static bool QuitRequested { get; set; }

        public static SynchronizationContext Context => s_Context;

        internal static void EnsureContext()
        {
            if (SynchronizationContext.Current != s_Context) SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        /// <summary>Creates a prefab: an asset GameObject in no scene, with no life cycle of its own; Instantiate makes live copies.</summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name, true);

        /// <summary>Calls the callback once a frame (in the Update phase) until it returns false.</summary>
        public static void AddFrameCallback(Func<bool> callback)
        {
            lock (s_FrameCallbacksLock) s_FrameCallbacks.Add(callback);
        }

        public static void RunFrames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count; i++) Step(deltaTime);
        }

        /// <summary>Steps frames until the condition holds; each frame also gives work on other threads a millisecond of real time.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step();
                Thread.Sleep(1);
            }
            return condition();
        }

        /// <summary>Runs one frame.</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            EnsureContext();
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            // Neither delta is capped here, unlike Unity, which limits Time.deltaTime to
            // Time.maximumDeltaTime.
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            RunDestroys();

            List<MonoBehaviour> behaviours = s_Behaviours.ToList();
            foreach (MonoBehaviour mb in behaviours)
            {
                if (!mb.m_Started && mb.isActiveAndEnabled)
                {
                    mb.m_Started = true;
                    SendMessage(mb, "Start");
                }
            }
            // FixedUpdate, the trigger messages and WaitForFixedUpdate coroutines run exactly once
            // per Step, whatever the deltaTime, unlike Unity, which runs zero or more fixed steps
            // per frame at Time.fixedDeltaTime intervals.
            ForEachActive(behaviours, "FixedUpdate");
            Physics.SendTriggerMessages();
            RunCoroutines(2);
            ForEachActive(behaviours, "Update");
            RunCoroutines(0);
            RunInvokes();
            RunPosted();
            RunFrameCallbacks();
            ForEachActive(behaviours, "LateUpdate");
            // With no rendering step here, end-of-frame coroutines resume straight after
            // LateUpdate, whereas Unity resumes them after the frame is rendered.
            RunCoroutines(1);
            RunDestroys();
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        private static void ForEachActive(List<MonoBehaviour> behaviours, string message)
        {
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.m_Started && mb.isActiveAndEnabled) SendMessage(mb, message);
            }
        }

        private static void RunCoroutines(int phase)
        {
            foreach (Coroutine c in s_Coroutines.ToList())
            {
                bool ready;
                try
                {
                    ready = c.WantsPhase(phase);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.Stop();
                    continue;
                }
                if (ready) c.Advance();
            }
        }

        private static void RunInvokes()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToList())
            {
                foreach (InvokeEntry entry in mb.m_Invokes.ToList())
                {
                    if (Time.time < entry.Time || !mb || !mb.m_Invokes.Contains(entry)) continue;
                    if (entry.RepeatRate >= 0f) entry.Time += Mathf.Max(entry.RepeatRate, 0.0001f);
                    else mb.m_Invokes.Remove(entry);
                    if (entry.RepeatRate < 0f || mb.isActiveAndEnabled) SendMessage(mb, entry.MethodName);
                }
            }
        }

        private static void RunPosted()
        {
            int count = s_Context.Queue.Count;
            for (int i = 0; i < count && s_Context.Queue.TryDequeue(out var item); i++)
            {
                try
                {
                    item.Item1(item.Item2);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static void RunFrameCallbacks()
        {
            List<Func<bool>> callbacks;
            lock (s_FrameCallbacksLock)
            {
                callbacks = s_FrameCallbacks;
                s_FrameCallbacks = new List<Func<bool>>();
            }
            var keep = new List<Func<bool>>();
            foreach (Func<bool> callback in callbacks)
            {
                try
                {
                    if (callback()) keep.Add(callback);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            lock (s_FrameCallbacksLock) s_FrameCallbacks.InsertRange(0, keep);
        }

        private static void RunDestroys()
        {
            foreach (var pending in s_PendingDestroys.ToList())
            {
                if (pending.time > Time.time) continue;
                s_PendingDestroys.Remove(pending);
                if (pending.obj) pending.obj.DestroyNow();
            }
        }

        internal static void QueueDestroy(Object obj, float delay) => s_PendingDestroys.Add((obj, Time.time + delay));

        internal static void AddInvoke(MonoBehaviour mb, string methodName, float time, float repeatRate) =>
            mb.m_Invokes.Add(new InvokeEntry { MethodName = methodName, Time = Time.time + time, RepeatRate = repeatRate });

        // ---- life cycle ----

        internal static void Register(MonoBehaviour mb) => s_Behaviours.Add(mb);

        /// <summary>Awake and OnEnable of a component added to an active object.</summary>
        internal static void Activate(Component component)
        {
            if (!(component is MonoBehaviour mb) || mb.m_Destroyed) return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                SendMessage(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_OnEnableCalled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.m_OnEnableCalled = true;
                SendMessage(mb, "OnEnable");
            }
        }

        internal static void ActivateHierarchy(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.m_Components.ToList()) Activate(c);
            foreach (Transform child in go.transform.m_Children.ToList()) ActivateHierarchy(child.gameObject);
        }

        private static void DeactivateHierarchy(GameObject go)
        {
            if (!go.m_ActiveSelf) return;
            foreach (Component c in go.m_Components.ToList())
            {
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                    if (mb.m_OnEnableCalled)
                    {
                        mb.m_OnEnableCalled = false;
                        SendMessage(mb, "OnDisable");
                    }
                }
            }
            foreach (Transform child in go.transform.m_Children.ToList()) DeactivateHierarchy(child.gameObject);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            if (active) ActivateHierarchy(go);
            else
            {
                bool self = go.m_ActiveSelf;
                go.m_ActiveSelf = true;
                DeactivateHierarchy(go);
                go.m_ActiveSelf = self;
            }
        }

        internal static void EnabledChanged(Behaviour behaviour, bool enabled)
        {
            if (!(behaviour is MonoBehaviour mb)) return;
            if (enabled) Activate(mb);
            else if (mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                SendMessage(mb, "OnDisable");
            }
        }

        internal static void DestroyComponent(Component c, bool wasActive)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                mb.CancelInvoke();
                if (mb.m_OnEnableCalled)
                {
                    mb.m_OnEnableCalled = false;
                    SendMessage(mb, "OnDisable");
                }
                if (mb.m_Awoken) SendMessage(mb, "OnDestroy");
                s_Behaviours.Remove(mb);
            }
            c.m_Destroyed = true;
            c.gameObject?.RemoveComponent(c);
        }

        /// <summary>Calls a message method (any access, declared on the type or a base type) if the object has one; exceptions are logged as Unity does.</summary>
        public static void SendMessage(object target, string message, params object[] args)
        {
            MethodInfo method = FindMethod(target.GetType(), message, args.Length);
            if (method == null) return;
            try
            {
                object result = method.Invoke(target, args.Length == 0 ? null : args);
                if (result is Task task && task.IsFaulted) Debug.LogException(task.Exception.InnerException);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        private static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue((type, name + argCount), out MethodInfo cached)) return cached;
                MethodInfo found = null;
                for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition);
                }
                return s_Methods[(type, name + argCount)] = found;
            }
        }

        /// <summary>Runs every [RuntimeInitializeOnLoadMethod] static method of the given load type in the loaded assemblies,
        /// in the order of their classes' names (Unity leaves the order open).</summary>
        public static void RunInitializeOnLoadMethods(RuntimeInitializeLoadType loadType)
        {
            var methods = new List<MethodInfo>();
            string engine = typeof(Object).Assembly.GetName().Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == engine)))
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                methods.AddRange(types.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == loadType));
            }
            foreach (MethodInfo method in methods.OrderBy(m => m.DeclaringType.Name, StringComparer.Ordinal).ThenBy(m => m.Name, StringComparer.Ordinal))
            {
                try
                {
                    method.Invoke(null, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }

        /// <summary>Calls OnApplicationQuit on every live behaviour, as Unity does when the player quits.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToList())
            {
                if (mb) SendMessage(mb, "OnApplicationQuit");
            }
        }

        /// <summary>Raised by Reset, for stand-ins that keep per-frame state (input devices).</summary>
        internal static event Action Resetting;

        /// <summary>Tests: destroys every object and clears the loop, time, scenes, prefs cache and registered resources.</summary>
        public static void Reset()
        {
            EnsureContext();
            Resetting?.Invoke();
            foreach (GameObject go in GameObject.s_Live.ToList())
            {
                if (go && go.transform.parent == null) go.DestroyNow();
            }
            foreach (ScriptableObject so in ScriptableObject.s_Live.ToList()) so.DestroyNow();
            GameObject.s_Live.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_PendingDestroys.Clear();
            lock (s_FrameCallbacksLock) s_FrameCallbacks.Clear();
            while (s_Context.Queue.TryDequeue(out _)) { }
            Time.frameCount = 0;
            Time.time = Time.unscaledTime = Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.timeScale = 1f;
            QuitRequested = false;
            SceneManagement.SceneManager.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
        }
    }
}
