/*
 * Keeps one persistent GameHostConfigPersistenceManager that stores two GameHostConfig JSON files
 * in Unity's persistent data path: one for hosting and one for single-player. Loads return a fresh
 * default config when the file is missing and null when reading or parsing throws, including on
 * cancellation. Saves log failures instead of throwing. The first instance claims the static
 * Instance in Awake and survives scene loads; later copies destroy their own GameObject.
 */
using Cysharp.Threading.Tasks;
using FireworksMania.Common;
using System.Threading;
using UnityEngine;

namespace FireworksMania.Persistance
{
    public class GameHostConfigPersistenceManager : MonoBehaviour
    {
        /// <summary>
        /// Constructing this service also resets the global JsonConvert default settings.
        /// </summary>
        PersistenceService persistenceService = new PersistenceService();

        private string _hostConfigFilePath;
        private string _singleplayerConfigFilePath;

        private static GameHostConfigPersistenceManager _instance;

        // Public static property to access the instance
        public static GameHostConfigPersistenceManager Instance
        {
            // Null until the first instance has run Awake.
            get { return _instance; }
        }

        private void Awake()
        {
            // A second copy, for example one from reloading a scene that contains this object,
            // removes its whole GameObject and keeps the existing singleton.
            if (_instance != null && _instance != this)
            {
                Debug.LogWarning("Destroying GameHostConfigPersistenceManager instance... this shouldn't happen really as there should be only one", this);
                Destroy(this.gameObject);
                return;
            }

            _instance = this;
            DontDestroyOnLoad(gameObject);

            // Paths are only set here, so calls made before Awake get a null path.
            _hostConfigFilePath = Application.persistentDataPath + "/host.config";
            _singleplayerConfigFilePath = Application.persistentDataPath + "/singleplayer.config";
        }

        public async UniTask SaveHostConfigAsync(GameHostConfig hostConfig, CancellationToken token = default)
        {
            try
            {
                await persistenceService.SaveToFileAsync(hostConfig, _hostConfigFilePath, token);
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"Unable to save {typeof(GameHostConfig).Name} to '{_hostConfigFilePath}': {ex}");
            }
        }


        public async UniTask<GameHostConfig> LoadHostConfigAsync(CancellationToken token = default)
        {
            try
            {
                // A missing file loads as null, which the ?? turns into a default config.
                return await this.persistenceService.LoadFromFileAsync<GameHostConfig>(_hostConfigFilePath, token) ?? new GameHostConfig();
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"Unable to load {typeof(GameHostConfig).Name} from '{_hostConfigFilePath}', Exception: '{ex}'");

                // Null tells the caller that loading failed, as opposed to the file simply not
                // existing; a cancelled load also ends here.
                return null;
            }
        }

        public async UniTask SaveSinglePlayerHostConfigAsync(GameHostConfig hostConfig, CancellationToken token = default)
        {
            try
            {
                await persistenceService.SaveToFileAsync(hostConfig, _singleplayerConfigFilePath, token);
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"Unable to save {typeof(GameHostConfig).Name} to '{_singleplayerConfigFilePath}': {ex}");
            }
        }


        public async UniTask<GameHostConfig> LoadSinglePlayerHostConfigAsync(CancellationToken token = default)
        {
            try
            {
                // Same rules as the host config, using the single-player file.
                return await this.persistenceService.LoadFromFileAsync<GameHostConfig>(_singleplayerConfigFilePath, token) ?? new GameHostConfig();
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"Unable to load {typeof(GameHostConfig).Name} from '{_singleplayerConfigFilePath}', Exception: '{ex}'");

                return null;
            }
        }
    }
}
