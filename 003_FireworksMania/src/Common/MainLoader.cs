/*
 * Before the first scene loads, creates the main, console and mod-manager prefabs from Resources,
 * in that order. DontDestroyOnLoad keeps each one alive across later scene loads.
 */
using FireworksMania.Core;
using FireworksMania.Core.Messaging;
using Newtonsoft.Json;
using UnityEngine;

namespace FireworksMania.Common
{
    public class MainLoader : MonoBehaviour
    {
        /// <summary>
        /// Unity calls this static method once, before the first scene loads, without any
        /// MainLoader instance in a scene.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void LoadMain()
        {
            Debug.Log("GameVersion: " + Application.version);

            InitializeMainPrefab();
            InitializeConsolePrefab();
            InitializeModManagerPrefab();

        }

        private static void InitializeModManagerPrefab()
        {
            string prefabPath = "Prefabs/ModManager";
            // The `as` cast gives null when the loaded asset is not a GameObject, and the check
            // below turns that into a UnityException.
            var prefabInstance = Instantiate(Resources.Load(prefabPath)) as GameObject;
            if (prefabInstance == null)
            {
                throw new UnityException("Unable to load '" + prefabPath + "'");
            }
            DontDestroyOnLoad(prefabInstance);
        }

        private static void InitializeConsolePrefab()
        {
            string prefabPath = "Prefabs/Quantum Console Variant Prefab";
            var prefabInstance = Instantiate(Resources.Load(prefabPath)) as GameObject;
            if (prefabInstance == null)
            {
                throw new UnityException("Unable to load '" + prefabPath + "'");
            }
            DontDestroyOnLoad(prefabInstance);
            // The console is switched off as soon as it is created, so the game starts with it
            // hidden.
            prefabInstance.GetComponent<QFSW.QC.QuantumConsole>().Deactivate();
        }

        private static void InitializeMainPrefab()
        {
            string prefabPath = "Prefabs/Main Prefab";
            var prefabInstance = Instantiate(Resources.Load(prefabPath)) as GameObject;
            if (prefabInstance == null) {
                throw new UnityException("Unable to load '" + prefabPath + "'");
            }
            DontDestroyOnLoad(prefabInstance);
        }

    }
}
