// Stand-in for Unity's UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode): named scenes that hold root objects; a loaded scene starts empty (engine scenes are not written).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    [Serializable]
    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        public int handle => m_Handle;
        private SceneManager.SceneRecord Record => SceneManager.Find(m_Handle);
        public string name => Record?.Name ?? "";
        /// <summary>
        /// Gives the scene name, while Unity gives the scene's asset path, such as one under Assets
        /// ending in .unity.
        /// </summary>
        public string path => Record?.Name ?? "";
        public bool isLoaded => Record != null && Record.IsLoaded;
        public bool IsValid() => Record != null;

        public GameObject[] GetRootGameObjects()
        {
            int h = m_Handle;
            return GameObject.s_Live.Where(go => go && go.transform.parent == null && go.m_SceneHandle == h).ToArray();
        }

        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
    }

    public static class SceneManager
    {
        internal class SceneRecord
        {
            public int Handle;
            public string Name;
            public bool IsLoaded;
        }

        private static readonly List<SceneRecord> s_Scenes = new List<SceneRecord>();
        private static int s_NextHandle = 1;
        private static SceneRecord s_Active;
        private static SceneRecord s_DontDestroyOnLoad;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        static SceneManager() => Reset();

        internal static void Reset()
        {
            s_Scenes.Clear();
            s_DontDestroyOnLoad = new SceneRecord { Handle = s_NextHandle++, Name = "DontDestroyOnLoad", IsLoaded = true };
            s_Active = NewScene("");
        }

        private static SceneRecord NewScene(string name)
        {
            var record = new SceneRecord { Handle = s_NextHandle++, Name = name, IsLoaded = true };
            s_Scenes.Add(record);
            return record;
        }

        internal static SceneRecord Find(int handle) => handle == s_DontDestroyOnLoad.Handle ? s_DontDestroyOnLoad : s_Scenes.FirstOrDefault(s => s.Handle == handle);
        internal static Scene GetSceneByHandle(int handle) => new Scene(handle);
        internal static Scene DontDestroyOnLoadScene => new Scene(s_DontDestroyOnLoad.Handle);

        public static int sceneCount => s_Scenes.Count;
        public static Scene GetActiveScene() => new Scene(s_Active.Handle);
        public static Scene GetSceneAt(int index) => new Scene(s_Scenes[index].Handle);
        public static Scene GetSceneByName(string name) => new Scene(s_Scenes.FirstOrDefault(s => s.Name == name)?.Handle ?? 0);

        public static bool SetActiveScene(Scene scene)
        {
            SceneRecord record = s_Scenes.FirstOrDefault(s => s.Handle == scene.handle);
            if (record == null) return false;
            SceneRecord previous = s_Active;
            s_Active = record;
            activeSceneChanged?.Invoke(new Scene(previous.Handle), scene);
            return true;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        /// <summary>
        /// All of the load, including unloading old scenes, the active-scene switch and
        /// sceneLoaded, happens before this returns; Unity finishes LoadScene in the next frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Debug.Log($"SceneManager: loading scene '{sceneName}' ({mode})");
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneRecord old in s_Scenes.ToList()) Unload(old);
            }
            SceneRecord record = NewScene(sceneName);
            var scene = new Scene(record.Handle);
            if (mode == LoadSceneMode.Single || s_Active == null || !s_Scenes.Contains(s_Active)) SetActiveScene(scene);
            sceneLoaded?.Invoke(scene, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var operation = new AsyncOperation();
            EngineLoop.AddFrameCallback(() =>
            {
                if (!operation.allowSceneActivation)
                {
                    operation.progress = 0.9f;
                    return true;
                }
                LoadScene(sceneName, mode);
                operation.Complete();
                return false;
            });
            return operation;
        }

        /// <summary>
        /// The last loaded scene can be unloaded here too; Unity refuses to unload it.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            SceneRecord record = s_Scenes.FirstOrDefault(s => s.Name == sceneName);
            if (record == null) return null;
            var operation = new AsyncOperation();
            EngineLoop.AddFrameCallback(() =>
            {
                Unload(record);
                operation.Complete();
                return false;
            });
            return operation;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneRecord record = s_Scenes.FirstOrDefault(s => s.Handle == scene.handle);
            return record == null ? null : UnloadSceneAsync(record.Name);
        }

        private static void Unload(SceneRecord record)
        {
            if (!s_Scenes.Contains(record)) return;
            foreach (GameObject go in new Scene(record.Handle).GetRootGameObjects()) Object.DestroyImmediate(go);
            record.IsLoaded = false;
            s_Scenes.Remove(record);
            if (s_Active == record && s_Scenes.Count > 0) SetActiveScene(new Scene(s_Scenes[0].Handle));
            sceneUnloaded?.Invoke(new Scene(record.Handle));
        }

        public static void MergeScenes(Scene sourceScene, Scene destinationScene)
        {
            foreach (GameObject go in sourceScene.GetRootGameObjects()) go.SetScene(destinationScene);
            SceneRecord record = s_Scenes.FirstOrDefault(s => s.Handle == sourceScene.handle);
            if (record != null) Unload(record);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene) => go.transform.root.gameObject.SetScene(scene);
    }
}
