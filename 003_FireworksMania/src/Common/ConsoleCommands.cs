/*
 * Console commands, marked with Quantum Console's Command attribute, for inspecting and adjusting
 * a running session. They report the Mod.IO environment, count inventory entries, read or change
 * the local player's walk and run speeds, and list or look up Netcode prefab hashes and spawned
 * network objects. They also summarise AudioSources and let the host broadcast a notification.
 * Each command looks up what it needs through scene searches or singletons when it runs, so the
 * class keeps no state of its own.
 */
using FireworksMania.Core;
using FireworksMania.Inventory;
using QFSW.QC;
using QFSW.QC.Utilities;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Common
{
    static class ConsoleCommands
    {
        /// <summary>
        /// The getter below compares this value with the plugin's configured game API key to decide
        /// which environment is active.
        /// </summary>
        private static readonly string _defaultModIoAPIKey = "YOUR_DEFAULT_MODIO_API_KEY";
        private static readonly string _betaModIoAPIKey = "YOUR_BETA_MODIO_API_KEY";

        public enum ModIoEnvironmentEnum
        {
            Default = 0,
            Beta = 1,
        }

        [CommandDescription("Get or set the Mod.IO target environment. Requieres restart after changing the environment.")]
        [Command]
        public static ModIoEnvironmentEnum ModIoEnvironment
        {
            get
            {
                // Any key that differs from _defaultModIoAPIKey is reported as Beta, and every
                // read also writes a log line; EnableOnBetaModIoBehavior calls this getter too.
                ModIoEnvironmentEnum currentEnvironment = ModIO.PluginSettings.data.gameAPIKey == _defaultModIoAPIKey ? ModIoEnvironmentEnum.Default : ModIoEnvironmentEnum.Beta;
                Debug.Log($"Current Mod.IO environment = '{currentEnvironment}'");

                return currentEnvironment;
            }
        }

        [Command]
        public static void TotalCountOfLoadedFireworks()
        {
            // The repository is resolved on each call, and the logged count is the number of
            // entries in its definition dictionary.
            var inventory = DependencyResolver.Instance.Get<EntityDefinitionRepository>();
            var allFireworks = inventory.EntityDefinitionDictionary;

            int count = allFireworks.Count;

            Debug.Log($"There is a total of '{count}' loaded pieces of fireworks in the inventory right now");
        }

        [Command]
        public static float PlayerWalkSpeed
        {
            // Every read and write searches the scene again and uses the first enabled
            // FMCharacterController, so a change affects only that controller.
            get => Object.FindObjectsOfType<FMCharacterController>().FirstOrDefault(x => x.enabled).WalkStableMoveSpeed;
            set => Object.FindObjectsOfType<FMCharacterController>().FirstOrDefault(x => x.enabled).WalkStableMoveSpeed = value;
        }

        [Command]
        public static float PlayerRunSpeed
        {
            // This uses the same lookup as PlayerWalkSpeed but targets the run speed field.
            get => Object.FindObjectsOfType<FMCharacterController>().FirstOrDefault(x => x.enabled).RunStableMoveSpeed;
            set => Object.FindObjectsOfType<FMCharacterController>().FirstOrDefault(x => x.enabled).RunStableMoveSpeed = value;
        }

        [Command]
        public static void ListNetworkManagerPrefabs()
        {
            // Without a NetworkManager the command prints nothing at all.
            if (NetworkManager.Singleton != null)
            {
                foreach (var networkPrefab in NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs)
                {
                    NetworkObject networkObject = networkPrefab.Prefab.GetComponent<NetworkObject>();
                    Debug.Log($"GlobalObjectIdHash: '{networkObject.PrefabIdHash}', SourceHashToOverride: '{networkPrefab.SourceHashToOverride}', TargetPrefabGlobalObjectIdHash: '{networkPrefab.TargetPrefabGlobalObjectIdHash}', SourcePrefabGlobalObjectIdHash: '{networkPrefab.SourcePrefabGlobalObjectIdHash}' -> {networkPrefab.Prefab.name}");
                }
            }
        }

        [Command]
        public static void LookUpGlobalHashIdInNetworkManagerPrefabs(uint globalObjectIdHash)
        {
            if (NetworkManager.Singleton != null)
            {
                // This is a linear search in registration order. The first prefab whose hash
                // matches is logged with the prefab as context, and the method returns at once.
                foreach (var networkPrefab in NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs)
                {
                    NetworkObject networkObject = networkPrefab.Prefab.GetComponent<NetworkObject>();
                    if(networkObject.PrefabIdHash == globalObjectIdHash)
                    {
                        Debug.Log($"GlobalObjectIdHash: '{globalObjectIdHash}' -> {networkPrefab.Prefab.name}", networkPrefab.Prefab);
                        return;
                    }
                }

                // This is reached only after every registered prefab has been checked without a
                // match.
                Debug.Log($"GlobalObjectIdHash '{globalObjectIdHash}' not found in NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs");
            }
        }

        [Command]
        public static void ListInSceneNetworkObjects()
        {
            // Sorting by InstanceID gives a stable listing order. Passing each GameObject as log
            // context links each entry back to its object.
            NetworkObject[] allNetworkObjects = Object.FindObjectsByType<NetworkObject>(FindObjectsSortMode.InstanceID);

            foreach (var networkObject in allNetworkObjects)
            {
                Debug.Log($"GlobalObjectIdHash: '{networkObject.PrefabIdHash}' -> {networkObject.gameObject.name}", networkObject.gameObject);
            }
        }

        [Command]
        public static void AudioSourceCount()
        {
            // Passing true includes inactive objects in the search. DistinctBy then groups the
            // sources by clip. For example, four sources where two share clip A, one plays B and
            // one has none report 4 sources and 3 distinct clips.
            AudioSource[] allAudioSources = Object.FindObjectsOfType<AudioSource>(true);
            var distinctAudioSources = allAudioSources.DistinctBy(x => x.clip);
            Debug.Log($"Currently {allAudioSources.Length} AudioSources in the hierarchy (both enabled and disabled) with {distinctAudioSources.Count()} distinct audioclips");
        }

        [Command]
        public static void HostMessage(string message, string header = "Message from Host")
        {
            if (NetworkManager.Singleton != null)
            {
                // On a client, or with no NetworkManager, the command does nothing and logs
                // nothing.
                if (NetworkManager.Singleton.IsServer)
                {
                    // Networked
                    SharedNetworkManager.Instance.ShowNotificationMessageToAllClients(header, message);
                }
            }
        }
    }
}
