using System;
using System.Reflection;

using UnityEngine;

using UMod.AssetSharing;
using UMod.HotReloading.Watchers;
using UMod.Shared;
using UMod.Shared.Exceptions;
using UMod.Scripting;
using UMod.Security;

namespace UMod.Settings
{
    /// <summary>
    /// Project-wide mod runtime settings stored as a serialized asset. Every property reads or
    /// writes its backing field directly, with no validation or clamping.
    /// </summary>
    [Serializable]
    public sealed class UModSettings : ModScriptableAsset<UModSettings>
    {
        /// <summary>
        /// These fields are saved with the asset but hidden from the default inspector. Renaming a
        /// field drops its saved value on the next load.
        /// </summary>
        [SerializeField] [HideInInspector]
        private bool allowCommandLine = true;
        [SerializeField] [HideInInspector]
        private string commandLineFormat = "+mod=$(PATH)";

        [SerializeField] [HideInInspector]
        private bool allowLoadAssets = true;

        [SerializeField] [HideInInspector]
        private bool allowSceneChanges = true;
        [SerializeField] [HideInInspector]
        private bool autoLoadModScenes = true;

        [SerializeField] [HideInInspector]
        private bool allowModsCreatedByOlderUnityVersions = false;
        [SerializeField] [HideInInspector]
        private bool cleanupModObjects = true;
        [SerializeField] [HideInInspector]
        private LogLevel logLevel = LogLevel.Error;
        /// <summary>
        /// 13107200 bytes is 12.5 MiB (12.5 × 1048576). Because it is an int, the budget cannot
        /// exceed int.MaxValue bytes, about 2 GiB.
        /// </summary>
        [SerializeField] [HideInInspector]
        private int memoryBudgetBytes = 13107200;

        /// <summary>
        /// Project-relative path. Unlike the other fields, it is internal and shown in the
        /// inspector.
        /// </summary>
        [SerializeField]
        internal string exampleModDirectory = "Assets/UMod/Examples/ExampleMods";

        [SerializeField] [HideInInspector]
        private bool discoverNonPublicScriptTypes = true;
        [SerializeField] [HideInInspector]
        private bool discoverNonPublicScriptMembers = true;
        [SerializeField] [HideInInspector]
        private bool caseSensitiveScriptNames = true;

        [SerializeField] [HideInInspector]
        private bool preloadSharedGameAssets = true;

        /// <summary>
        /// Created here so a fresh asset starts with non-null objects. The getter-only properties
        /// let callers change their contents but not replace them.
        /// </summary>
        [SerializeField] [HideInInspector]
        private ModdableSettings moddableSettings = new ModdableSettings();
        [SerializeField] [HideInInspector]
        private NamingSettings moddableNamingSettings = new NamingSettings();

        /// <summary>
        /// Starts null, so SecurityRestrictions returns null until restrictions are assigned, and
        /// code reading it must allow for that.
        /// </summary>
        [SerializeField] [HideInInspector]
        private ModSecurityRestrictions securityRestrictions = null;


        [SerializeField] [HideInInspector]
        private bool logSecurityIllegalReferences = true;
        [SerializeField] [HideInInspector]
        private bool logSecurityIllegalReferenceOccurences = true;

        /// <summary>
        /// By default, only code that has not already been validated is checked at runtime.
        /// </summary>
        [SerializeField] [HideInInspector]
        private ModRuntimeSecurityCheck runtimeSecurityCheck = ModRuntimeSecurityCheck.OnlyValidateUncheckedCode;

        /// <summary>
        /// Covers both instance and static members, public only. NonPublic is added per call from
        /// the discovery switches.
        /// </summary>
        private const BindingFlags defaultScriptFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;


        /// <summary>
        /// Whether or not mods can be loaded using command line arguments.
        /// </summary>
        public bool AllowCommandLine { get { return allowCommandLine; } set { allowCommandLine = value; } }

        /// <summary>
        /// Mod load command line format.
        /// Use $(PATH) as a placeholder for the mod path.
        /// </summary>
        public string CommandLineFormat { get { return commandLineFormat; } set { commandLineFormat = value; } }

        /// <summary>
        /// Allows a mod to load assets from its bundles.
        /// </summary>
        public bool AllowLoadAssets { get { return allowLoadAssets; } set { allowLoadAssets = value; } }

        /// <summary>
        /// Whether a mod allowed to change scenes and/or load additive scenes.
        /// </summary>
        public bool AllowSceneChanges { get { return allowSceneChanges; } set { allowSceneChanges = value; } }

        /// <summary>
        /// Whether mod scenes should be automatically loaded when the mod is loaded.
        /// <para>See <see cref="AllowSceneChanges"/></para>
        /// </summary>
        public bool AutoLoadModScenes { get { return autoLoadModScenes; } set { autoLoadModScenes = value; } }

        /// <summary>
        /// Whether or not mod loading is allowed if the mod was created targeting an older Unity version.
        /// </summary>
        public bool AllowModsCreatedByOlderUnityVersions { get { return allowModsCreatedByOlderUnityVersions; } set { allowModsCreatedByOlderUnityVersions = value; } }

        /// <summary>
        /// Whether or not UMod will make sure to cleanup any leaked mod objects.
        /// </summary>
        public bool CleanupModObjects { get { return cleanupModObjects; } set { cleanupModObjects = value; } }

        /// <summary>
        /// The logging sensitivity level.
        /// </summary>
        public LogLevel LogLevel { get { return logLevel; } set { logLevel = value; } }

        /// <summary>
        /// Maximum Memory Budget in bytes
        /// </summary>
        public int MemoryBudgetBytes
        {
            get { return memoryBudgetBytes; }
            set { memoryBudgetBytes = value; }
        }

        /// <summary>
        /// Whether or not UMod scans for non-public script types.
        /// </summary>
        public bool DiscoverNonPublicScriptTypes { get { return discoverNonPublicScriptTypes; } set { discoverNonPublicScriptTypes = value; } }

        /// <summary>
        /// Whether or not UMod scans for non-public script members.
        /// </summary>
        public bool DiscoverNonPublicScriptMembers { get { return discoverNonPublicScriptMembers; } set { discoverNonPublicScriptMembers = value; } }

        /// <summary>
        /// Whether or not to differences in casing of script names.
        /// <para>For example: CasedName != casedname.</para>
        /// </summary>
        public bool CaseSensitiveScriptNames { get { return caseSensitiveScriptNames; } set { caseSensitiveScriptNames = value; } }

        /// <summary>
        /// Should shared game assets be preloaded.
        /// </summary>
        public bool PreloadSharedGameAssets { get { return preloadSharedGameAssets; } set { preloadSharedGameAssets = value; } }

        /// <summary>
        /// The Moddable Settings
        /// </summary>
        public ModdableSettings ModdableSettings { get { return moddableSettings; } }

        /// <summary>
        /// The Moddable Asset Naming Settings
        /// </summary>
        public NamingSettings ModdableNamingSettings { get { return moddableNamingSettings; } }
        
        /// <summary>
        /// Mod security restrictions.
        /// </summary>
        public ModSecurityRestrictions SecurityRestrictions { get { return securityRestrictions; } set { securityRestrictions = value; } }

        /// <summary>
        /// Whether or not to log illegal references.
        /// </summary>
        public bool LogSecurityIllegalReferences { get { return logSecurityIllegalReferences; } set { logSecurityIllegalReferences = value; } }
        /// <summary>
        /// Whether or not to log occurences of illegal references.
        /// </summary>
        public bool LogSecurityIllegalReferenceOccurences { get { return logSecurityIllegalReferenceOccurences; } set { logSecurityIllegalReferenceOccurences = value; } }

        /// <summary>
        /// Whether or not to also validate already allowed code during runtime.
        /// </summary>
        public ModRuntimeSecurityCheck RuntimeSecurityCheckMode { get { return runtimeSecurityCheck; } set { runtimeSecurityCheck = value; } }


        /// <summary>
        /// When discoverNonPublicScriptTypes is true, the result is Instance | Static | Public |
        /// NonPublic; otherwise it is the three defaults.
        /// </summary>
        internal BindingFlags GetScriptTypeBindings()
        {
            BindingFlags flags = defaultScriptFlags;
            if (discoverNonPublicScriptTypes)
                flags |= BindingFlags.NonPublic;
            return flags;
        }
        /// <summary>
        /// Same rule as GetScriptTypeBindings, but driven by discoverNonPublicScriptMembers.
        /// </summary>
        internal BindingFlags GetScriptMemberBindings()
        {
            BindingFlags flags = defaultScriptFlags;
            if (discoverNonPublicScriptMembers)
                flags |= BindingFlags.NonPublic;
            return flags;
        }
    }
}
