/*
 * Represents one scene inside a mod's asset bundle and loads it through Unity's SceneManager. It
 * can load at once, or through a coroutine run by the async handler that reports progress on a
 * ModAsyncOperation. The scene's short name is its file name without the extension, taken from the
 * full path. Dispose only drops the bundle reference, and IsAlive reports that.
 */
namespace UMod.Bridge
{
    using System;
    using System.Collections;
    using System.IO;
    using UMod.Shared;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    using Object = UnityEngine.Object;

    /// <inheritdoc cref="IModScene"/>
    internal sealed class ModScene : IModScene
    {
        /// <inheritdoc cref="IModScene.AssetID"/>
        public int AssetID => sceneID;

        /// <inheritdoc cref="IModScene.AssetIndexValue"/>
        public int AssetIndexValue => -1;

        /// <inheritdoc cref="IModScene.FullName"/>
        public string FullName => fullName;

        /// <inheritdoc cref="IModScene.RelativeName"/>
        public string RelativeName => relativeName;

        /// <inheritdoc cref="IModScene.Name"/>
        public string Name => name;

        /// <inheritdoc cref="IModScene.Extension"/>
        public string Extension => ".unity";

        /// <inheritdoc cref="IModScene.IsLoaded"/>
        public bool IsLoaded
        {
            get
            {
                // Checks every loaded scene by its short name, so any loaded scene with a matching
                // file name counts, even one from another folder or bundle.
                for (int i = 0; i < SceneManager.sceneCount; i++)
                {
                    if (SceneManager.GetSceneAt(i).name == name)
                        return true;
                }
                return false;
            }
        }

        /// <inheritdoc cref="IModScene.IsAlive"/>
        public bool IsAlive => this.scenes != null;

        private int sceneID = -1;

        private string fullName = string.Empty;

        private string relativeName = string.Empty;

        private string name = string.Empty;

        private IModAsyncHandler asyncHandler = null;

        private AssetBundle scenes = null;

        internal ModScene(IModAsyncHandler asyncHandler, AssetBundle bundle, int sceneID, string fullName, string relativeName)
        {
            this.asyncHandler = asyncHandler;
            scenes = bundle;
            this.sceneID = sceneID;
            this.relativeName = relativeName;
            this.fullName = fullName;
            // "Assets/MyMod/Levels/Intro.unity" gives "Intro", the name that IsLoaded and Load
            // use.
            name = Path.GetFileNameWithoutExtension(fullName);
        }

        public override string ToString()
        {
            return string.Format("{0}({1})", typeof(ModScene).Name, relativeName);
        }

        /// <inheritdoc cref="IModScene.Load(bool)" />
        public void Load(bool additive = false)
        {
            LoadSceneMode mode = additive ? LoadSceneMode.Additive : LoadSceneMode.Single;
            // Load passes the short name, while LoadAsync passes the full path to the coroutine.
            SceneManager.LoadScene(name, mode);
        }

        /// <inheritdoc cref="IModScene.LoadAsync(bool)"/>
        public ModAsyncOperation LoadAsync(bool additive = false)
        {
            ModAsyncOperation loadProgress = new ModAsyncOperation();
            // The operation is returned at once and updated later by the coroutine, so callers
            // poll it or wait for it to complete.
            asyncHandler.RunAsync(WaitForAsyncSceneLoad(fullName, additive, loadProgress));
            return loadProgress;
        }

        /// <inheritdoc cref="IModScene.Dispose()"/>
        public void Dispose()
        {
            // Only the reference is cleared. The bundle is not unloaded here, and Load still goes
            // through SceneManager afterwards.
            scenes = null;
        }

        private IEnumerator WaitForAsyncSceneLoad(string name, bool additive, ModAsyncOperation async)
        {
            LoadSceneMode mode = additive ? LoadSceneMode.Additive : LoadSceneMode.Single;
            AsyncOperation op = SceneManager.LoadSceneAsync(name, mode);
            // A null operation means the load never started; it is reported as a failed
            // completion.
            if (op == null)
            {
                async.MarkAsCompleted(false);
                yield break;
            }

            async.Status = "Loading scene: " + name;
            while (!op.isDone)
            {
                // Progress is copied once per frame until the load finishes, and then the
                // operation is marked as a success.
                async.Progress = op.progress;
                yield return null;
            }

            async.MarkAsCompleted(true);
        }
    }
}
