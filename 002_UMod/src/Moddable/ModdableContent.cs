using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UMod.Settings;
using UMod.Shared;
using UMod.Moddable.Providers;

namespace UMod.Moddable
{
    /// <summary>
    /// Specifies that this component, and its attached game object, content can be modded by other mods
    /// </summary>
    [ExecuteInEditMode]
    public class ModdableContent : MonoBehaviour
    {
        static Dictionary<Component, List<ModdableAssetType>> targetModdableComponentSet = new Dictionary<Component, List<ModdableAssetType>>();
        static List<ModHost> sharedHostSet = new List<ModHost>();

        [SerializeField]
        [HideInInspector]
        private ModdableAssetType lastAssetType = ModdableAssetType.Material;

        [SerializeField]
        private ModdableObjectReference objectReference = new ModdableObjectReference();
        ModHost contentOwner = null;
        ModdableComponentContentProvider componentContentProvider = null;
        ModdableComponentContent[] initialComponentContent = null;
        List<AppliedModdableContent> appliedContent = new List<AppliedModdableContent>();
        internal static System.Action<ModdableContent> onRegisterNewModdableContent;
        internal static System.Action<ModdableContent> onUnregisterExistingModdableContent;

        /// <summary>
        /// The unique reference of the moddable object that this content belongs to
        /// </summary>
        public ModdableObjectReference ObjectReference
        {
            get
            {
                if (!objectReference.IsValid)
                    objectReference = GetOrCreateModdableReferenceForObject(gameObject);
                return objectReference;
            }
        }

        /// <summary>
        /// Can be used by other mods to determine how the original content conflict should be handled
        /// </summary>
        public ModdableConflictBehaviour ConflictBehaviour
        {
            get
            {
                if (Application.isPlaying && moddableSettings == ModdableSettingsSource.UseSettings)
                    return ModScriptableAsset<UModSettings>.Active.ModdableSettings.ConflictBehaviour;
                return conflictBehaviour;
            }
        }

        /// <summary>
        /// Can be used by other mods to determine what happens should the applied mod content unload
        /// </summary>
        public ModdableUnloadBehaviour UnloadBehaviour
        {
            get
            {
                if (Application.isPlaying && moddableSettings == ModdableSettingsSource.UseSettings)
                    return ModScriptableAsset<UModSettings>.Active.ModdableSettings.UnloadBehaviour;
                return unloadBehaviour;
            }
        }

        /// <summary>
        /// Is moddable content allowed to use array indexing to target specific parts of a moddable mesh, material or texture etc..
        /// </summary>
        public bool AllowAssetIndexing
        {
            get
            {
                if (Application.isPlaying && moddableSettings == ModdableSettingsSource.UseSettings)
                    return ModScriptableAsset<UModSettings>.Active.ModdableSettings.AllowAssetIndexing;
                return allowAssetIndexing;
            }
        }

        /// <summary>
        /// Should the original game content be restored when this moddable component is destroyed
        /// </summary>
        public bool RevertContentOnDestroy
        {
            get
            {
                if (Application.isPlaying && moddableSettings == ModdableSettingsSource.UseSettings)
                    return ModScriptableAsset<UModSettings>.Active.ModdableSettings.RevertContentOnDestroy;
                return revertContentOnDestroy;
            }
        }

        /// <summary>
        /// Get a naming scheme override component, if attached, for this object.
        /// </summary>
        public ModdableContentNamingSchemeOverride NamingSchemeOverride
        {
            get
            {
                return GetComponent<ModdableContentNamingSchemeOverride>();
            }
        }

        /// <summary>
        /// Enumerates all the different types of moddable content
        /// </summary>
        public enum ModdableAssetType
        {
            /// <summary>
            /// Mesh asset that should be used on the target <see cref="MeshFilter"/> component
            /// </summary>
            Mesh,
            /// <summary>
            /// Model prefab that should be instantiated on the target <see cref="Transform"/> component
            /// </summary>
            Model,
            /// <summary>
            /// Material asset that should be applied to the target <see cref="Renderer"/> component
            /// </summary>
            Material,
            /// <summary>
            /// Texture asset that should be applied to the main texture of the first material on the target <see cref="Renderer"/> component
            /// </summary>
            Texture,
            /// <summary>
            /// Runtime controller asset that should be applied to the target <see cref="Animator"/> component
            /// </summary>
            AnimatorController
        }

        /// <summary>
        /// Enumerates the different behaviours for handling mod content conflicts
        /// </summary>
        public enum ModdableConflictBehaviour
        {
            /// <summary>
            /// Moddable content of the first loaded mod will remain until the mod is unloaded and any further content conflicts will be ignored
            /// </summary>
            FirstLoaded,
            /// <summary>
            /// Moddable content of the last loaded mod will remain until the mod is unloaded and content of any other loaded mods will be ignored
            /// </summary>
            LastLoaded,
            /// <summary>
            /// If moddable content used by 2 or more mods is overlapping, no mod content will be used and the bahaviour will revert back to the default game behaviour
            /// </summary>
            RevertDefault
        }

        /// <summary>
        /// Enumerates the different ways moddable components can receive content conflict behaviour
        /// </summary>
        public enum ModdableSettingsSource
        {
            /// <summary>
            /// The moddable content will use the default settings set in the <see cref="UModSettings"/> scriptable object
            /// </summary>
            UseSettings,
            /// <summary>
            /// The moddable content will use custom settings set in this moddable content component
            /// </summary>
            Custom
        }

        public enum ModdableUnloadBehaviour
        {
            /// <summary>
            /// Original target component content is restored when the mod that loaded the content is unloaded
            /// </summary>
            RevertDefault,
            /// <summary>
            /// If a mod is unloaded, the bahaviour will either load content from a different loaded mod or, if no mods are suitable, revert back to the default game behaviour
            /// </summary>
            RevertConflictingModOrDefault,
            /// <summary>
            /// Nothing will happen when a mod unloads. Note: this option may cause broken asset links in Unity
            /// </summary>
            DoNothing
        }

        /// <summary>
        /// What should happen to the applied content when the source mod is unloaded
        /// </summary>
        [Tooltip("What should happen when the source mod is unloaded. \n1/Revert Default: The original game asset content will be restored. \n2/RevertConflictingModOrDefault: The target component content will either be replaced with content from another mod with suitable content " +
            "that may have previously been conflicting or treverted to the default game asset content \n3/Do Nothing: The modded content will remain but asset links may be broken when the mod is unloade")]
        public ModdableUnloadBehaviour unloadBehaviour = ModdableUnloadBehaviour.RevertDefault;

        /// <summary>
        /// What should happen when 2 or more loaded mods target the same moddable content
        /// </summary>
        [Tooltip("What should happen when 2 or more mods with the same target moddable content are loaded. \n1/ First Loaded: The first loaded mod has content override priority. " +
            "\n2/ Last Loaded: The last mod to be loaded has content override priority. " +
            "\n3/ Revert Default: A conflict will cause the target mod component to use the default game asset. Ie. No modding will occur.")]
        public ModdableConflictBehaviour conflictBehaviour = ModdableConflictBehaviour.FirstLoaded;

        /// <summary>
        /// Should moddable content used array indexing in order to disambiguate the target 
        /// index that moddable content should be applied to
        /// </summary>
        [Tooltip("Should array indexing syntax be allowed for mod asset names in order to indicate which position/index the content should be applied at. This is useful for target components that " +
            "have multiple content slots such as Materials or Textures.")]
        public bool allowAssetIndexing = true;

        /// <summary>
        /// With this enabled, the original target component content will be restored when a moddable content is destroyed
        /// </summary>
        [Tooltip("When enabled, any applied modded content will be reverted to the original asset when this component is destroyed")]
        public bool revertContentOnDestroy = true;

        /// <summary>
        /// Should the moddable content component be restored to the defaults as set in the UModSettings or use custom local settings
        /// </summary>
        [SerializeField]
        public ModdableSettingsSource moddableSettings = ModdableSettingsSource.UseSettings;

        /// <summary>
        /// The type of asset that can be modded
        /// </summary>
        [Tooltip("The type of asset that can be modded on the target component")]
        public ModdableAssetType assetType = ModdableAssetType.Material;

        /// <summary>
        /// The component that moddable content will be applied to
        /// </summary>
        [Tooltip("The target component that moddable content should be applied to. You should assign a component that matches the 'Asset type' specified above. For example: if you select a 'Mesh' asset type then you should assign a 'Mesh Filter' component where the mod content mesh will be applied")]
        public Component targetModdableComponent = null;

        /// <summary>
        /// If true then the moddable content will be applied immediately, otherwise you will need to call 'ApplyModdableContent' to load and apply
        /// </summary>
        [Tooltip("When enabled, the moddable content will be applied automatically when the game is loaded or a new mod is loaded. If this option is disabled you will need to manually call 'ApplyModdableContent()' in order for the content to be modified")]
        public bool autoApplyContent = true;

        /// <summary>
        /// Can the moddable content be loaded in the background when it's applied
        /// </summary>
        [Tooltip("Should content loading be performed asynchronously in the background or should the main game thread be blocked until the content has been loaded")]
        public bool loadContentAsync = true;

        public void Awake()
        {
            if (!Application.isPlaying)
            {
                if (onRegisterNewModdableContent != null)
                    onRegisterNewModdableContent(this);
                return;
            }

            if(targetModdableComponent == null)
            {
                enabled = false;
                Log.Warning(this, $"Moddable content '{gameObject}' has no target moddable component assigned. The content will not be modded");
                return;
            }

            componentContentProvider = ModdableComponentContentProvider.GetComponentContentProviderForComponent(targetModdableComponent);
            if(componentContentProvider == null)
            {
                enabled = false;
                throw new ModNotSupportedException("The specified target moddable component type is not supported by the modding engine");
            }

            // ensure multiple same component + asset type fetches can only be active once per game object
            if (targetModdableComponentSet.ContainsKey(targetModdableComponent))
            {
                if (targetModdableComponentSet[targetModdableComponent].Contains(assetType))
                {
                    Log.Error(this, $"Multiple 'ModdableContent' components target the same component with the same asset type on object '{targetModdableComponent.gameObject}'. This is not allowed.");
                    enabled = false;
                    return;
                }
                targetModdableComponentSet[targetModdableComponent].Add(assetType);
            }
            else
            {
                List<ModdableAssetType> assetTypes = new List<ModdableAssetType>();
                assetTypes.Add(assetType);
                targetModdableComponentSet.Add(targetModdableComponent, assetTypes);
            }

            Mod.OnLoadComplete += OnModLoaded;
        }

        public void Start()
        {
            if (!Application.isPlaying)
                return;
            initialComponentContent = componentContentProvider.GetActiveContentForComponent(targetModdableComponent);
            if (Mod.IsRunningMods && autoApplyContent)
            {
                var loadedHosts = ModHost.AllLoadedModHosts;
                ApplyModdableContent(loadedHosts);
                foreach (var host in loadedHosts)
                {
                    host.OnModWillUnload += () => OnModWillUnload(host);
                }
            }
        }

        public void OnDestroy()
        {
            if (Application.isEditor && !Application.isPlaying)
                return;
            Mod.OnLoadComplete -= OnModLoaded;
            if (RevertContentOnDestroy)
                RevertModdableContent();
        }

        public void RemoveFromNamingScheme()
        {
            if (Application.isEditor && !Application.isPlaying)
            {
                if (onUnregisterExistingModdableContent != null)
                    onUnregisterExistingModdableContent(this);
            }
        }

        public void AddToNamingScheme()
        {
            if (Application.isEditor && !Application.isPlaying)
            {
                if (onRegisterNewModdableContent != null)
                    onRegisterNewModdableContent(this);
            }
        }

        public void Reset()
        {
            ReplaceTargetComponentBasedOnAssetType();
        }

        public void OnValidate()
        {
            if (assetType != lastAssetType)
            {
                lastAssetType = assetType;
                ReplaceTargetComponentBasedOnAssetType();
                if (onRegisterNewModdableContent != null)
                    onRegisterNewModdableContent(this);
            }
        }

        public void OnModLoaded(ModHost host)
        {
            if (autoApplyContent)
            {
                host.OnModWillUnload += () => OnModWillUnload(host);
                // the last loaded mod takes over the content that earlier mods applied
                if (ConflictBehaviour == ModdableConflictBehaviour.LastLoaded)
                    RevertModdableContent();
                ApplyModdableContent(ModHost.AllLoadedModHosts);
            }
        }

        public void OnModWillUnload(ModHost host)
        {
            // only if the same host being unloaded matches the applied content owner
            if (host != contentOwner)
                return;

            if (UnloadBehaviour == ModdableUnloadBehaviour.RevertDefault)
            {
                RevertModdableContent();
            }
            else if (UnloadBehaviour == ModdableUnloadBehaviour.RevertConflictingModOrDefault)
            {
                // unload revert behaviour. Cycle all mods except the recently unloaded and apply 
                // whatever mods are still suitable supposed to be applied.
                // The content of the unloaded mod is reverted first, so the other mods are evaluated again
                List<ModHost> loadedModHosts = new List<ModHost>(ModHost.AllLoadedModHosts);
                if (loadedModHosts.Contains(contentOwner))
                    loadedModHosts.Remove(contentOwner);
                RevertModdableContent();
                ApplyModdableContent(loadedModHosts.ToArray());
            }
        }

        public void ApplyModdableContent()
        {
            ApplyModdableContent(ModHost.AllLoadedModHosts);
        }

        public void ApplyModdableContent(ModHost[] targetMods)
        {
            SortLoadedModsByLoadTimestamp(targetMods);

            // play it safe, if there was no naming scheme we shouldn't attempt this
            string targetAssetName = ModScriptableAsset<UModSettings>.Active.ModdableNamingSettings.GetObjectFinalNamingScheme(ObjectReference, assetType);
            if (targetAssetName == null)
            {
                Log.Error(this, $"Cannot apply moddable content for object '{gameObject}'. The object has no valid asset naming scheme");
                return;
            }

            ApplyModdableContentWithConflictHandling(sharedHostSet, targetAssetName);
        }

        public void RevertModdableContent()
        {
            foreach(var content in appliedContent)
            {
                OnWillRevertContent(targetModdableComponent, content.InitialComponentContent);
                content.RevertModdableContent();
            }
            appliedContent.Clear();
            contentOwner = null;
        }

        public AppliedModdableContent GetAppliedContent()
        {
            if (appliedContent.Count > 0)
                return appliedContent[0];
            return null;
        }

        public AppliedModdableContent GetAppliedContentWithIndex(int assetIndex)
        {
            if (assetIndex == -1)
                return GetAppliedContent();
            foreach (var content in appliedContent)
            {
                if(content.HasModdableContentIndex && content.ModdableContentIndex == assetIndex)
                {
                    return content;
                }
            }
            return null;
        }

        public AppliedModdableContent[] GetAllAppliedContent()
        {
            return appliedContent.ToArray();
        }

        public ModdableComponentContent GetInitialComponentContent(int index = -1)
        {
            if (index == -1 && initialComponentContent.Length == 1)
                return initialComponentContent[0];
            else foreach (var content in initialComponentContent)
                {
                    if (content.ContentIndex == index)
                        return content;
                }
            return ModdableComponentContent.invalid;
        }

        void SortLoadedModsByLoadTimestamp(IEnumerable<ModHost> targetHosts)
        {
            sharedHostSet.Clear();
            foreach (var modHost in targetHosts)
            {
                // all targets must be loaded and contains assets
                if (!modHost.IsModLoaded || !modHost.HasAssets)
                    continue;
                sharedHostSet.Add(modHost);
            }
            // sort mods by time loaded
            sharedHostSet = sharedHostSet.OrderBy((m) => m.LoadResult.LoadTimestamp.Ticks).ToList();
        }

        void ApplyModdableContentWithConflictHandling(List<ModHost> hosts, string assetName)
        {
            // if last matching mod content gets priority then reverse the order
            if (ConflictBehaviour == ModdableConflictBehaviour.LastLoaded)
            {
                hosts.Reverse();
            }

            for (int i = 0; i < hosts.Count; i++)
            {
                bool hasMatch = false;

                // target asset cannot exist with or without index suffix
                if (AllowAssetIndexing)
                {
                    hasMatch = hosts[i].Assets.ExistsIndexed(assetName);
                }
                else
                {
                    hasMatch = hosts[i].Assets.Exists(assetName);
                }

                if (hasMatch)
                {
                    IModAsset[] destAssets = null;
                    if (AllowAssetIndexing)
                    {
                        destAssets = hosts[i].Assets.FindIndexed(assetName);
                    }
                    else
                    {
                        // multiple asset existance checks with and without indexing enabled for the moddable content. If a mod has 
                        // been built for UMod 0.52 during the index experimental phase, this check will ensure there is backwards compatibility 
                        // with existing index target names.
                        // Note: applying indexed named mod content to unindexed targets is not allowed.

                        // look for unindexed target asset name... E.g MyMaterial
                        var asset = hosts[i].Assets.Find(assetName);
                        destAssets = asset != null ? new IModAsset[] { asset } : new IModAsset[0];
                    }

                    foreach (IModAsset destAssetData in destAssets)
                    {
                        if (ConflictBehaviour == ModdableConflictBehaviour.RevertDefault && appliedContent.Count > 0)
                        {
                            AppliedModdableContent currentApplied = null;

                            if(destAssetData.AssetIndexValue != -1)
                            {
                                currentApplied = GetAppliedContentWithIndex(destAssetData.AssetIndexValue);
                            }
                            else
                            {
                                currentApplied = GetAppliedContent();
                            }

                            if (currentApplied != null && currentApplied.IsModdableContentApplied)
                            {
                                RevertModdableContent();
                                continue;
                            }
                        }

                        // the first mod in conflict order keeps the content it applied
                        if (ConflictBehaviour != ModdableConflictBehaviour.RevertDefault && GetAppliedContentWithIndex(destAssetData.AssetIndexValue) != null)
                            continue;

                        ModdableComponentContent moddableContent = GetInitialComponentContent(destAssetData.AssetIndexValue);
                        AppliedModdableContent newAppliedContent = new AppliedModdableContent(this, targetModdableComponent, componentContentProvider, moddableContent);
                        appliedContent.Add(newAppliedContent);
                        LoadAndReplaceModdableContent(hosts[i], destAssetData, newAppliedContent);
                    }
                }
            }
        }

        void LoadAndReplaceModdableContent(ModHost host, IModAsset asset, AppliedModdableContent modAppliedContent)
        {
            if (loadContentAsync)
            {
                StartCoroutine(WaitForLoadAndReplaceModdableContent(host, asset, modAppliedContent));
                return;
            }

            var assetFromMod = asset.Load(true);

            if (assetFromMod != null)
            {
                ModdableComponentContent content = new ModdableComponentContent(assetFromMod, asset.AssetIndexValue);
                ReplaceContentUsingActiveContentProvider(host, asset, modAppliedContent, content);
                contentOwner = host;
            }
        }

        /// <summary>
        /// Inheriting content classes can override this method to provide custom modding behaviour
        /// </summary>
        protected virtual void OnWillReplaceContent(Component targetComponent, ModdableComponentContent content)
        {
        }

        /// <summary>
        /// Inheriting content classes can override this method to provide custom modding behaviour
        /// </summary>
        protected virtual void OnWillRevertContent(Component targetComponent, ModdableComponentContent content)
        {
        }

        System.Collections.IEnumerator WaitForLoadAndReplaceModdableContent(ModHost host, IModAsset asset, AppliedModdableContent modAppliedContent)
        {
            ModAsyncOperation loadAsyncLoadOp = asset.LoadAsync(true);
            while (!loadAsyncLoadOp.IsDone)
                yield return null;

            if (loadAsyncLoadOp.IsSuccessful)
            {
                ModdableComponentContent content = new ModdableComponentContent(loadAsyncLoadOp.Result, asset.AssetIndexValue);
                ReplaceContentUsingActiveContentProvider(host, asset, modAppliedContent, content);
                contentOwner = host;
            }
        }

        void ReplaceContentUsingActiveContentProvider(ModHost host, IModAsset asset, AppliedModdableContent modAppliedContent, ModdableComponentContent content)
        {
            OnWillReplaceContent(targetModdableComponent, content);
            modAppliedContent.ApplyModdableContent(host, content, asset.FullName);
        }

        private void ReplaceTargetComponentBasedOnAssetType()
        {
            switch (assetType)
            {
                case ModdableAssetType.AnimatorController:
                    targetModdableComponent = GetComponent<Animator>();
                    break;
                case ModdableAssetType.Material:
                case ModdableAssetType.Texture:
                    targetModdableComponent = GetComponent<Renderer>();
                    break;
                case ModdableAssetType.Mesh:
                    targetModdableComponent = GetComponent<MeshFilter>();
                    break;
                case ModdableAssetType.Model:
                    targetModdableComponent = transform;
                    break;
            }
        }

        /// <summary>
        /// Get an existing or create a new <see cref="ModdableObjectReference"/> for a game object
        /// </summary>
        /// <param name="gameObject">The game object to get or create a moddable reference name for</param>
        /// <returns>The new moddable reference</returns>
        public static ModdableObjectReference GetOrCreateModdableReferenceForObject(GameObject gameObject)
        {
            var mcontents = gameObject.GetComponents<ModdableContent>();
            foreach (var mc in mcontents)
            {
                if (mc.objectReference.IsValid)
                    return mc.objectReference;
            }
            return ModdableObjectReference.CreateNew();
        }
    }
}
