/*
 * Creates one ModScene for each scene path, using the paths given or, if none are given, every
 * scene in the bundle. Each scene gets a relative name and a random ID that is unique across all
 * ModScenes instances in the process. A null bundle leaves the scene list empty.
 */
namespace UMod.Bridge
{
    using System.Collections.Generic;
    using System.IO;
    using UMod.Shared;
    using UnityEngine;

    /// <inheritdoc cref="IModScenes"/>
    internal sealed class ModScenes : ModScenesBridge
    {
        protected override IModScene[] SceneSources => modScenes;

        private ModScene[] modScenes = new ModScene[0];

        public ModScenes(IModAsyncHandler async, AssetBundle bundle, string modFolderRelative, string[] scenePaths)
        {
            if (bundle == null)
                return; // no scenes to load

            // load all scene names if none are supplied
            string[] sceneNames = scenePaths == null ? bundle.GetAllScenePaths() : scenePaths;
            modScenes = new ModScene[sceneNames.Length];

            for (int s = 0; s < modScenes.Length; s++)
            {
                // load scene
                string scene = sceneNames[s];

                // strip off the mods relative folder name (if any) if it exists.
                string relativeName = scene;
                try
                {
                    // Removes the folder length plus one characters without checking the prefix.
                    // Folder "Assets/MyMod" turns "Assets/MyMod/Levels/Intro.unity" into
                    // "Levels/Intro". A path too short for the removal throws, and the full path
                    // with its extension is kept.
                    relativeName = scene.Remove(0, modFolderRelative.Length + 1);
                    relativeName = Path.ChangeExtension(relativeName, null);
                }
                catch { /* Don't care */ }

                // create scene
                int sceneID = CreateSceneID();
                modScenes[s] = new ModScene(async, bundle, sceneID, scene, relativeName);
            }
        }

        private static int CreateSceneID()
        {
            int sceneID = -1;
            // Starting at -1 forces at least one draw; IDs are never removed from the static set.
            while (sceneID == -1 || cachedSceneIds.Contains(sceneID))
            {
                sceneID = Random.Range(0, int.MaxValue);
            }
            cachedSceneIds.Add(sceneID);
            return sceneID;
        }

        private static HashSet<int> cachedSceneIds = new HashSet<int>();
    }
}
