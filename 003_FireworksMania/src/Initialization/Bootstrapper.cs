using FireworksMania.Common;
using FireworksMania.UI;
using ModIO;
using QFSW.QC;
using System;
using System.IO;
using UnityEngine;

namespace FireworksMania.Initialization
{
    public class Bootstrapper : MonoBehaviour
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void LoadMain()
        {
            Debug.Log($"GameVersion: {Application.version}, Platform: {Application.platform}");

            // https://docs.unity3d.com/Manual/execution-order.html
            // All Instantiate: Awake -> OnEnable -> Start
            // All DontDestroyOnLoad: Awake -> OnEnable -> Still in Awake -> Start

            // UI Before Scene stuph
            InitializePrefab("Prefabs/UI/EventSystem");
            InitializePrefab("Prefabs/UI/PopupCanvas");
            InitializePrefab("Prefabs/UI/UINotificationManager");
            InitializePrefab("Prefabs/UI/BadWordManager");

            // Managers
            InitializePrefab("Prefabs/UnityServiceInitializer");     // This will also initialize Auth
            InitializePrefab("Prefabs/SettingsManager");
            InitializePrefab("Prefabs/GameHostConfigPersistenceManager");
            InitializePrefab("Prefabs/AuthManager");
            InitializePrefab("Prefabs/BannedPlayersManager");
            InitializePrefab("Prefabs/SteamManager");
            InitializePrefab("Prefabs/GraphyManager");
            InitializePrefab("Prefabs/SceneLoadingManager");

            InitializePrefab("Prefabs/MasterAudio");

            InitializePrefab("Prefabs/QuantumConsoleManager", console =>
            {
                console.GetComponent<QuantumConsole>().Deactivate();
            });
            TryClearModCacheOnceToRemoveLegacyMods();

            InitializePrefab("Prefabs/ModManager");
            InitializePrefab("Prefabs/InputManager");
        }

        private static void TryClearModCacheOnceToRemoveLegacyMods()
        {
            // NOTE: 2024-DEC-06
            // There are some old legacy mods installed on my computers - that depends on files from Streets of Rage - causing it to crash when loading.
            // We can not delete the files when the game is running, so we have to delete them in the bootstrap scene. 
            // This should be a one-time thing as I have dropped the old files now and all maps will be dependency free
            if (!SettingsManager.Instance.HaveClearedModCache2024_12_6)
            {
                try
                {
                    if (Directory.GetDirectories(DataStorage.INSTALLATION_DIRECTORY).Length > 0)
                    {
                        UINotificationManager.Instance.ShowOkModalPopup("Workshop Cache Cleared",
                            "Due to some issue with legacy mods, I sadly had to delete all local data related to the Workshop. Luckily this should be a one-time thing. Sadly, this means you have to subscribe again to the mods you want - sorry!",
                            "Ok, I understand");

                        if (Directory.Exists(DataStorage.CACHE_DIRECTORY))
                        {
                            Debug.LogWarning($"Deleting mod.io cache directory to remove legacy mods: '{DataStorage.CACHE_DIRECTORY}'");
                            Directory.Delete(DataStorage.CACHE_DIRECTORY, true);
                        }

                        if (Directory.Exists(DataStorage.INSTALLATION_DIRECTORY))
                        {
                            Debug.LogWarning($"Deleting mod.io installation directory to remove legacy mods: '{DataStorage.INSTALLATION_DIRECTORY}'");
                            Directory.Delete(DataStorage.INSTALLATION_DIRECTORY, true);
                        }

                        if (Directory.Exists(UserDataStorage.USER_DIRECTORY))
                        {
                            Debug.LogWarning($"Deleting mod.io user data directory to remove legacy mods: '{UserDataStorage.USER_DIRECTORY}'");
                            Directory.Delete(UserDataStorage.USER_DIRECTORY, true);
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"TryClearModCacheOnceToRemoveLegacyMods failed: '{e}'");
                }
                SettingsManager.Instance.HaveClearedModCache2024_12_6 = true;
            }
        }

        private static void InitializePrefab(string prefabResourcePath, Action<GameObject> onComplete = null)
        {
            var go = Instantiate(Resources.Load(prefabResourcePath)) as GameObject;
            if (go == null) throw new UnityException("Unable to instantiate '" + prefabResourcePath + "'");
            DontDestroyOnLoad(go);
            onComplete?.Invoke(go);
        }
    }
}
