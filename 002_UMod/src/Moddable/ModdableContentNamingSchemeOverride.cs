using UMod.Settings;
using UnityEngine;

namespace UMod.Moddable
{
    /// <summary>
    /// Allows overriding the object name section and/or asset name section of a moddable asset name scheme
    /// </summary>
    [DisallowMultipleComponent]
    public class ModdableContentNamingSchemeOverride : MonoBehaviour
    {
        /// <summary>
        /// The content folder name that applies to all moddable content on this object. If empty, the default folder name in <see cref="UModSettings"/> will be used.
        /// </summary>
        public string ModdableOverrideContentFolder
        {
            get
            {
                return moddableOverrideContentFolder;
            }
            set
            {
                moddableOverrideContentFolder = value;
            }
        }

        /// <summary>
        /// The content name that applies to all the moddable content on this game object. If empty, the game object name will be used.
        /// </summary>
        public string ModdableOverrideContentName
        {
            get
            {
                return moddableOverrideContentName;
            }
            set
            {
                moddableOverrideContentName = value;
            }
        }

        /// <summary>
        /// The asset naming override data celected for this object
        /// </summary>
        public NamingSettings.AssetNamingData[] ModdableOverrideAssetNames
        {
            get
            {
                return moddableOverrideAssetNames;
            }
            set
            {
                moddableOverrideAssetNames = value;
                if (moddableOverrideAssetNames == null)
                    moddableOverrideAssetNames = new NamingSettings.AssetNamingData[0];
            }
        }

        [SerializeField]
        [HideInInspector]
        internal bool assetNamesExpanded = false;

        [SerializeField]
        [HideInInspector]
        private string moddableOverrideContentFolder = "Content";

        [SerializeField]
        [HideInInspector]
        private string moddableOverrideContentName = "MyModdableContent";

        [SerializeField]
        [HideInInspector]
        private NamingSettings.AssetNamingData[] moddableOverrideAssetNames = new NamingSettings.AssetNamingData[]
        {
            new NamingSettings.AssetNamingData()
            {
                moddableAssetType = ModdableContent.ModdableAssetType.Material,
                moddableAssetName = "material"
            },
            new NamingSettings.AssetNamingData()
            {
                moddableAssetType = ModdableContent.ModdableAssetType.Texture,
                moddableAssetName = "texture"
            },
            new NamingSettings.AssetNamingData()
            {
                moddableAssetType = ModdableContent.ModdableAssetType.Mesh,
                moddableAssetName = "mesh"
            },
            new NamingSettings.AssetNamingData()
            {
                moddableAssetType = ModdableContent.ModdableAssetType.Model,
                moddableAssetName = "model"
            },
            new NamingSettings.AssetNamingData()
            {
                moddableAssetType = ModdableContent.ModdableAssetType.AnimatorController,
                moddableAssetName = "animator"
            }
        };

        /// <summary>
        /// Sets the overridden content name to the name of the attached game object
        /// </summary>
        public void Reset()
        {
            moddableOverrideContentName = gameObject.name;
        }

        /// <summary>
        /// Apply the naming overrides to the asset naming scheme
        /// </summary>
        public void ApplyOverrides()
        {
            var mcontents = GetComponents<ModdableContent>();
            foreach (var mc in mcontents)
                mc.RemoveFromNamingScheme();
            foreach (var mc in mcontents)
                mc.AddToNamingScheme();
        }

        /// <summary>
        /// Get a new folder name using the overridden folder nanme or the fallback value if no override name is specified
        /// </summary>
        public string GetModdableOverrideContentFolder(string fallbackValue)
        {
            if (!string.IsNullOrEmpty(moddableOverrideContentFolder))
                return moddableOverrideContentFolder;
            return fallbackValue;
        }

        /// <summary>
        /// Get a new name using the overridden content name or fallback value if no override value is specified
        /// </summary>
        public string GetModdableOverrideContentName(string fallbackValue)
        {
            if (!string.IsNullOrEmpty(moddableOverrideContentName))
                return moddableOverrideContentName;
            return fallbackValue;
        }

        /// <summary>
        /// Get a new asset name using the overridden asset name or the fallback value if no override was specified
        /// </summary>
        /// <param name="assetType">The type of asset to get an updated name from</param>
        /// <param name="fallbackValue">The fallback value to return if no overridden was specified</param>
        /// <returns>The overridden asset name or the fallback value</returns>
        public string GetModdableOverrideAssetName(ModdableContent.ModdableAssetType assetType, string fallbackValue)
        {
            foreach (var assetPair in moddableOverrideAssetNames)
            {
                if (assetPair.moddableAssetType == assetType)
                {
                    if (!string.IsNullOrEmpty(assetPair.moddableAssetName))
                        return assetPair.moddableAssetName;
                }
            }
            return fallbackValue;
        }
    }
}
