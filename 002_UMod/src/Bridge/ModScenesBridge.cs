/*
 * Gives every scene collection the same query and loading interface over the scene array that a
 * subclass supplies through SceneSources. A ModAssetsLookup answers the queries; it is built from
 * that array on first use and then reused, and it ignores case. Loading first finds the scene by
 * name, path or ID, then calls the scene itself. An unknown scene is silently skipped by Load but
 * gives an error operation from LoadAsync.
 */
namespace UMod.Bridge
{
    using UMod.Shared;
    using UnityEngine;

    /// <inheritdoc cref="IModScenes"/>
    internal abstract class ModScenesBridge : IModScenes
    {
        /// <summary>
        /// The scenes provided from the parent mod
        /// </summary>
        protected abstract IModScene[] SceneSources { get; }

        /// <inheritdoc cref="IModScenes.CanLoadScenes"/>
        public bool CanLoadScenes => true;

        /// <inheritdoc cref="IModScenes.SceneCount"/>
        public int SceneCount => SceneSources.Length;

        /// <inheritdoc cref="IModScenes.DefaultScene"/>
        public IModScene DefaultScene => SceneSources.Length > 0 ? SceneSources[0] : null;

        public const bool ignoreCase = true;

        /// <inheritdoc cref="IModAssetsIndex{T}.AssetNameToID(string)"/>
        public int SceneNameToID(string nameOrPath)
        {
            // The lookup is built here rather than in a constructor, so it reads SceneSources only
            // after the subclass has filled it.
            InitializeLookup();
            return sceneLookup.AssetNameToID(nameOrPath);
        }

        /// <inheritdoc cref="IModAssetsIndex{T}.Exists(string)"/>
        public bool Exists(string nameOrPath)
        {
            InitializeLookup();
            return sceneLookup.Exists(nameOrPath);
        }

        /// <inheritdoc cref="IModAssetsIndex{T}.ExistsIndexed(string)"/>
        public bool ExistsIndexed(string nameOrPath)
        {
            InitializeLookup();
            return sceneLookup.ExistsIndexed(nameOrPath);
        }

        /// <inheritdoc cref="IModAssetsIndex{T}.Exists(int)"/>
        public bool Exists(int sceneID)
        {
            InitializeLookup();
            return sceneLookup.Exists(sceneID);
        }

        /// <inheritdoc cref="IModAssetsIndex{T}.FindAllNames"/>
        public string[] FindAllNames()
        {
            InitializeLookup();
            return sceneLookup.FindAllNames();
        }

        /// <inheritdoc cref="IModAssetsIndex{T}.FindAllRelativeNames"/>
        public string[] FindAllRelativeNames()
        {
            InitializeLookup();
            return sceneLookup.FindAllRelativeNames();
        }

        /// <inheritdoc cref="IModAssetsIndex{T}.FindAll"/>
        public IModScene[] FindAll()
        {
            InitializeLookup();
            return sceneLookup.FindAll();
        }

        /// <inheritdoc cref="IModAssetsIndex{T}.FindAllWithName(string)"/>
        public IModScene[] FindAllWithName(string name)
        {
            InitializeLookup();
            return sceneLookup.FindAllWithName(name);
        }

        /// <inheritdoc cref="IModAssetsIndex{T}.FindAllInFolder(string)"/>
        public IModScene[] FindAllInFolder(string path)
        {
            InitializeLookup();
            return sceneLookup.FindAllInFolder(path);
        }

        /// <inheritdoc cref="IModAssetsIndex{T}.Find(string)"/>
        public IModScene Find(string nameOrPath)
        {
            InitializeLookup();
            return sceneLookup.Find(nameOrPath);
        }

        /// <inheritdoc cref="IModAssetsIndex{T}.FindIndexed(string)"/>
        public IModScene[] FindIndexed(string nameOrPath)
        {
            InitializeLookup();
            return sceneLookup.FindIndexed(nameOrPath);
        }

        /// <inheritdoc cref="IModAssetsIndex{T}.Find(int)"/>
        public IModScene Find(int sceneID)
        {
            InitializeLookup();
            return sceneLookup.Find(sceneID);
        }

        /// <inheritdoc cref="IModScenes.Load(string, bool)"/>
        public void Load(string nameOrPath, bool additive = false)
        {
            // Find resolves the name or path through the lookup; when nothing matches, nothing
            // loads and no error is raised.
            IModScene scene = this.Find(nameOrPath);
            if (scene != null)
            {
                scene.Load(additive);
            }
        }

        /// <inheritdoc cref="IModScenes.Load(int, bool)"/>
        public void Load(int sceneID, bool additive = false)
        {
            // Scene IDs are the random values given when the scenes were created, not positions in
            // the array.
            IModScene scene = this.Find(sceneID);
            if (scene != null)
            {
                scene.Load(additive);
            }
        }

        /// <inheritdoc cref="IModScenes.LoadAsync(string, bool)"/>
        public ModAsyncOperation LoadAsync(string nameOrPath, bool additive = false)
        {
            IModScene scene = this.Find(nameOrPath);
            if (scene != null)
            {
                return scene.LoadAsync(additive);
            }
            // The error operation lets callers handle a missing scene the same way as a failed
            // load.
            return ModAsyncOperation.Error("Scene not found"); // asset not found so just return an ERROR result
        }

        /// <inheritdoc cref="IModScenes.LoadAsync(int, bool)"/>
        public ModAsyncOperation LoadAsync(int sceneID, bool additive = false)
        {
            IModScene scene = this.Find(sceneID);
            if (scene != null)
            {
                return scene.LoadAsync(additive);
            }
            return ModAsyncOperation.Error("Scene not found"); // asset not found so just return an ERROR result
        }

        /// <inheritdoc cref="IModScenes.Dispose()"/>
        public void Dispose()
        {
            // Each source is treated as a ModScene and drops its bundle reference. The lookup is
            // kept, so queries still return the same scenes afterwards.
            foreach (ModScene scene in SceneSources)
            {
                scene.Dispose();
            }
        }

        private void InitializeLookup()
        {
            if (sceneLookup == null)
            {
                // The array is read only once, here. SceneCount and DefaultScene read SceneSources
                // directly, so they would differ from query results if a subclass swapped the
                // array later.
                sceneLookup = new ModAssetsLookup<IModScene>(SceneSources, ignoreCase);
            }
        }

        private ModAssetsLookup<IModScene> sceneLookup = null;

        /// <summary>
        /// These explicit interface members send the generic index calls to the same lookup;
        /// AssetNameToID forwards to SceneNameToID.
        /// </summary>
        int IModAssetsIndex<IModScene>.AssetNameToID(string assetNameOrPath)
        {
            return SceneNameToID(assetNameOrPath);
        }

        IModScene[] IModAssetsIndex<IModScene>.FindAllInFolderWithExtension(string path, string extension)
        {
            InitializeLookup();
            return sceneLookup.FindAllInFolderWithExtension(path, extension);
        }

        /// <summary>
        /// The extension filters are reachable only through the IModAssetsIndex interface, not as
        /// public members of this class.
        /// </summary>
        IModScene[] IModAssetsIndex<IModScene>.FindAllWithExtension(string extension)
        {
            InitializeLookup();
            return sceneLookup.FindAllWithExtension(extension);
        }
    }
}
