// Stand-in for mod.io's ModIO.ModManager: the server side holds no remote mods, so profiles come only from the plug-in's cache (DataStorage.CACHE_DIRECTORY/mods/<id>/profile.json), answered on a later frame as the server's are, and downloads finish at once; installed mods live under DataStorage.INSTALLATION_DIRECTORY.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace ModIO
{
    public static class ModManager
    {
        public static void GetModProfiles(IEnumerable<int> modIds, Action<IEnumerable<ModProfile>> onSuccess, Action<WebRequestError> onError)
        {
            var profiles = new List<ModProfile>();
            foreach (int modId in modIds)
            {
                string file = Path.Combine(DataStorage.CACHE_DIRECTORY, "mods", modId.ToString(), "profile.json");
                if (File.Exists(file))
                {
                    profiles.Add(JsonConvert.DeserializeObject<ModProfile>(File.ReadAllText(file)));
                }
            }
            Answer(() => onSuccess?.Invoke(profiles));
        }

        /// <summary>Hands a server answer back on a later frame, as the real service does, never inside the call.</summary>
        private static void Answer(Action answer)
        {
            int asked = Time.frameCount;
            EngineLoop.AddFrameCallback(() =>
            {
                if (Time.frameCount == asked) return true;
                answer();
                return false;
            });
        }

        public static string GetModInstallDirectory(int modId, int modfileId)
        {
            return Path.Combine(DataStorage.INSTALLATION_DIRECTORY, $"{modId}_{modfileId}");
        }

        public static IEnumerator DownloadAndUpdateMods_Coroutine(List<int> modIds, Action onCompleted)
        {
            onCompleted?.Invoke();
            yield break;
        }

        public static void UninstallMod(int modId, Action<bool> onComplete)
        {
            bool succeeded = true;
            foreach (string directory in Directory.GetDirectories(DataStorage.INSTALLATION_DIRECTORY, $"{modId}_*"))
            {
                try
                {
                    Directory.Delete(directory, true);
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"[mod.io] Unable to delete '{directory}': {e.Message}");
                    succeeded = false;
                }
            }
            onComplete?.Invoke(succeeded);
        }

        public static void GetModLogo(ModProfile profile, LogoSize size, Action<Texture2D> onLogoReceived, Action<WebRequestError> onError)
        {
            Answer(() => onError?.Invoke(new WebRequestError { errorMessage = $"The mod.io server holds no logo for mod {profile?.id}" }));
        }
    }
}
