using UnityEngine;

namespace UMod
{
    /// <summary>
    /// A settings asset of the library. The game may ship one under Resources, named after the type;
    /// when it does not, Active gives an instance holding the defaults.
    /// </summary>
    public abstract class ModScriptableAsset<T> : ScriptableObject where T : ModScriptableAsset<T>
    {
        private static T active = null;

        /// <summary>
        /// The game's asset, or the defaults when the game has none. Never null.
        /// </summary>
        public static T Active
        {
            get
            {
                if (active == null)
                {
                    active = LoadResources();

                    if (active == null)
                        active = CreateInstance<T>();
                }
                return active;
            }
        }

        /// <summary>
        /// The game's asset, or null when the game has none.
        /// </summary>
        public static T LoadResources()
        {
            return UnityEngine.Resources.Load<T>(typeof(T).Name);
        }

        public static void UnloadAsset()
        {
            active = null;
        }
    }

    /// <summary>
    /// Settings shared by the game and the mod tools.
    /// </summary>
    public sealed class UModSharedSettings : ModScriptableAsset<UModSharedSettings>
    {
        [SerializeField]
        private string modFileExtension = ".mod";

        public string ModFileExtension { get { return modFileExtension; } }
    }

    /// <summary>
    /// The lock of a game that accepts only mods locked to it.
    /// </summary>
    public sealed class ModLockAsset : ModScriptableAsset<ModLockAsset>
    {
        [SerializeField]
        private ModLockInfo lockInfo = null;

        public ModLockInfo LockInfo { get { return lockInfo; } }
    }
}
