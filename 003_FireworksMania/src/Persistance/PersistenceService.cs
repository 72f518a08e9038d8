/*
 * Stores objects as JSON files through Newtonsoft.Json. The synchronous methods do the work, and
 * the async ones run them on the thread pool and return to the caller's context. The constructor
 * replaces the process-wide JsonConvert.DefaultSettings with indented output and the "en" culture,
 * so each new instance resets those settings for all JsonConvert users.
 */
using Cysharp.Threading.Tasks;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using Newtonsoft.Json;

namespace FireworksMania.Persistance
{
    public class PersistenceService : IPersistenceService
    {
        public PersistenceService()
        {
            JsonConvert.DefaultSettings = () =>
            {
                var settings = new JsonSerializerSettings();
                settings.Formatting = Formatting.Indented;
                settings.Culture = new CultureInfo("en");
                return settings;
            };
        }

        public void SaveToFile(object objectToSave, string filePath)
        {
            // Formatting is passed explicitly; the other settings come from the global defaults.
            var json = JsonConvert.SerializeObject(objectToSave, Formatting.Indented);
            File.WriteAllText(filePath, json);
        }

        /// <summary>
        /// Overwrites any existing file at the path.
        /// </summary>
        public async UniTask SaveToFileAsync(object objectToSave, string filePath, CancellationToken token)
            => await UniTask.RunOnThreadPool(() => SaveToFile(objectToSave, filePath), true, token);

        public T LoadFromFile<T>(string filePath)
        {
            if (!File.Exists(filePath))
            {
                // A missing file gives default(T), which is null for classes, instead of an
                // exception; invalid JSON still throws.
                return default;
            }

            var json = File.ReadAllText(filePath);

            return JsonConvert.DeserializeObject<T>(json);
        }

        public async UniTask<T> LoadFromFileAsync<T>(string filePath, CancellationToken token)
            => await UniTask.RunOnThreadPool(() => LoadFromFile<T>(filePath), true, token);
    }
}
