// The start's prefab table: what the Unity project's saved prefabs under Resources/ hold, by path, for Bootstrapper and MainLoader.
using System.Reflection;
using DarkTonic.MasterAudio;
using FireworksMania;
using FireworksMania.Common;
using FireworksMania.Core.Definitions;
using FireworksMania.Initialization;
using FireworksMania.Modding;
using FireworksMania.Persistance;
using FireworksMania.UI;
using QFSW.QC;
using Tayx.Graphy;
using UnityEngine;
using UnityEngine.EventSystems;
using InputManager = FireworksMania.Input.InputManager;

namespace Player
{
    internal static class Prefabs
    {
        internal static void Register()
        {
            Resources.RegisterPrefab("Prefabs/UI/EventSystem", typeof(EventSystem));
            Resources.RegisterPrefab("Prefabs/UI/PopupCanvas", typeof(Canvas));
            Resources.RegisterPrefab("Prefabs/UI/UINotificationManager", typeof(UINotificationManager));
            var badWords = Resources.RegisterPrefab("Prefabs/UI/BadWordManager", typeof(BadWordManager)).GetComponent<BadWordManager>();
            Set(badWords, "_badWordsCSVFile", Resources.Load<TextAsset>("Data/BadWords"));
            Set(badWords, "_positiveSentencesCSVFile", Resources.Load<TextAsset>("Data/PositiveSentences"));
            Resources.RegisterPrefab("Prefabs/UnityServiceInitializer", typeof(UnityServiceInitializer));
            Resources.RegisterPrefab("Prefabs/SettingsManager", typeof(SettingsManager));
            Resources.RegisterPrefab("Prefabs/GameHostConfigPersistenceManager", typeof(GameHostConfigPersistenceManager));
            Resources.RegisterPrefab("Prefabs/AuthManager", typeof(AuthManager));
            Resources.RegisterPrefab("Prefabs/BannedPlayersManager", typeof(BannedPlayersManager));
            Resources.RegisterPrefab("Prefabs/SteamManager", typeof(SteamManager));
            Resources.RegisterPrefab("Prefabs/GraphyManager", typeof(GraphyManager), typeof(GraphyUIController));
            Resources.RegisterPrefab("Prefabs/SceneLoadingManager", typeof(SceneLoadingManager));
            Resources.RegisterPrefab("Prefabs/MasterAudio", typeof(MasterAudio), typeof(MasterAudioManager));
            Resources.RegisterPrefab("Prefabs/QuantumConsoleManager", typeof(QuantumConsole), typeof(ConsoleUIController));
            var modManager = Resources.RegisterPrefab("Prefabs/ModManager", typeof(ModManager)).GetComponent<ModManager>();
            Set(modManager, "_buildInMapDefinitions", new[] { Resources.Load<MapDefinition>("Maps/Flat") });
            Resources.RegisterPrefab("Prefabs/InputManager", typeof(InputManager));
            Resources.RegisterPrefab("Prefabs/Main Prefab", typeof(GameInitializer));
            Resources.RegisterPrefab("Prefabs/Quantum Console Variant Prefab", typeof(QuantumConsole));
        }

        private static void Set(object component, string field, object value) =>
            component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(component, value);
    }
}
