using System;
using System.Collections;
using System.IO;
using System.Reflection;
using FireworksMania.Common;
using FireworksMania.Inventory;
using UnityEngine;
using Xunit;
using ModManager = FireworksMania.Modding.ModManager;
using Object = UnityEngine.Object;

namespace FireworksMania.Tests.Mods
{
    /// <summary>
    /// A world with the start-up managers, as Bootstrapper makes them from the start's prefab table (the ModManager with the built-in
    /// map "Flat"); the mod terms are accepted.
    /// </summary>
    public abstract class ModTest : GameTest
    {
        protected readonly ModManager Mods;

        protected string LocalMods => Path.Combine(Application.persistentDataPath, "Mods");

        protected ModTest()
        {
            Bootstrap();
            Mods = ModManager.Instance;
            SettingsManager.Instance.ModTermsOfUseAccepted = true;
        }

        /// <summary>Runs a coroutine of the game to its end, frame by frame.</summary>
        protected void Run(IEnumerator routine, int maxFrames = 600)
        {
            bool done = false;
            Mods.StartCoroutine(Then(routine, () => done = true));
            Assert.True(EngineLoop.RunUntil(() => done, maxFrames));
        }

        private static IEnumerator Then(IEnumerator routine, Action done)
        {
            yield return routine;
            done();
        }

        /// <summary>Loads a map with its mods as the host, client and server loads do (SceneLoadingManager.LoadMapCoroutine).</summary>
        protected void LoadMap(string mapIdentifier)
        {
            if (Object.FindObjectOfType<EntityDefinitionRepository>() == null)
                new GameObject("MapEssentials").AddComponent<EntityDefinitionRepository>();
            Run(Mods.RefreshMapModDataItems());
            MethodInfo load = typeof(SceneLoadingManager).GetMethod("LoadMapCoroutine", BindingFlags.Instance | BindingFlags.NonPublic);
            Run((IEnumerator)load.Invoke(SceneLoadingManager.Instance, new object[] { Mods.TryGetMapData(mapIdentifier) }), 2000);
        }
    }
}
