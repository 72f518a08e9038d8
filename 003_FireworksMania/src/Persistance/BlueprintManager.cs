/*
 * Saves every SaveableEntity under FireworksManager to a JSON blueprint file, and loads such files
 * back by destroying matching entities, spawning replacements, restoring their state,
 * network-spawning them and finally post-activating them. The public entry points check the shared
 * _isBusy flag and refuse to start while another save or load is running. Progress goes out
 * through static events: OnBeginProgress, then OnProgress values rising toward 1, then
 * OnEndProgress from a finally block. During both directions a networked spawn-effect object
 * appears in front of the owner player's camera root, travels over entity positions and is then
 * despawned. That camera root arrives through the OwnerPlayerSpawned message, so saving needs the
 * message first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using FireworksMania.Common;
using FireworksMania.Core;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Persistence;
using FireworksMania.Core.Utilities;
using FireworksMania.Inventory;
using Steamworks;
using Unity.Netcode;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace FireworksMania.Persistance
{
    /// <summary>
    /// Payload of OnProgress: Value is the fraction done (0 to 1), and IsLongerLoading is true when
    /// a load exceeds the boosting limit and skips per-entity animation.
    /// </summary>
    public struct BlueprintProgressEventArgs
    {
        public BlueprintProgressEventArgs(float value, bool isLongerLoading)
        {
            Value = value;
            IsLongerLoading = isLongerLoading;
        }

        public float Value { get; }
        public bool IsLongerLoading { get; }
    }

    public class BlueprintManager : NetworkBehaviour
    {
        /// <summary>
        /// Reads and writes blueprint JSON; files that do not exist load as null rather than
        /// throwing.
        /// </summary>
        private IPersistenceService _persistenceService = new PersistenceService();

        [SerializeField]
        private GameObject _spawnEffectPrefab = null;

        private string _blueprintQuickSavePath = string.Empty;
        private string _blueprintFolderPath = string.Empty;
        private EntityDefinitionRepository _entityDefinitionRepository;
        /// <summary>
        /// Spawn position and rotation passed to SpawnForBlueprint; the entity gets its saved state
        /// only afterwards, through RestoreState.
        /// </summary>
        private Vector3 _zeroVector3 = Vector3.zero;
        private Quaternion _identityQuaternion = Quaternion.identity;

        /// <summary>
        /// Set for the whole duration of a save or load; every public save/load entry checks it so
        /// two operations never interleave.
        /// </summary>
        private bool _isBusy = false;
        /// <summary>
        /// Null until OwnerPlayerSpawned runs, then holds the player's PlayerCameraRoot rather than
        /// the player root; both the save and load paths place the spawn effect relative to it.
        /// </summary>
        private Transform _ownerPlayerTransform = null;

        /// <summary>
        /// Static events let UI subscribe without a reference to the manager instance.
        /// </summary>
        public static event Action OnBeginProgress;
        public static event Action OnEndProgress;
        public static event Action<BlueprintProgressEventArgs> OnProgress;

        /// <summary>
        /// Loads above this many entities yield only every 1000 entities and spawn without
        /// animation; smaller loads yield after each entity.
        /// </summary>
        private int _blueprintLoadingLimitBeforeBoosting = 1000;

        private void Awake()
        {
            // Blueprints live in a "Blueprints" folder under Unity's persistent data path; quick
            // save uses a fixed quicksave.json inside it.
            _blueprintFolderPath = Application.persistentDataPath + "/Blueprints/";
            _blueprintQuickSavePath = _blueprintFolderPath + "/quicksave.json";

            _entityDefinitionRepository = DependencyResolver.Instance.Get<EntityDefinitionRepository>();

            // Fails fast in Awake when the repository or the spawn-effect prefab is not available.
            Preconditions.CheckNotNull(_entityDefinitionRepository, this);
            Preconditions.CheckNotNull(_spawnEffectPrefab, this);

            // The stored transform is filled in later, when the owner player spawns.
            Messenger.AddListener<MessengerEventOwnerPlayerSpawned>(OwnerPlayerSpawned);
        }

        private NetworkObject InstantiateAndSpawnSpawnEffect(Vector3 initialPosition)
        {
            // The prefab must carry a NetworkObject; the instance is spawned on the network so all
            // clients see the effect.
            var instance = Instantiate(_spawnEffectPrefab, initialPosition, Quaternion.identity).GetComponent<NetworkObject>();
            instance.Spawn();

            return instance;
        }

        private void OwnerPlayerSpawned(MessengerEventOwnerPlayerSpawned arg)
        {
            _ownerPlayerTransform = arg.Player.transform;

            // Null check happens before GetComponent, so a missing player fails here with a clear
            // message.
            Preconditions.CheckNotNull(_ownerPlayerTransform, this);

            _ownerPlayerTransform = _ownerPlayerTransform.GetComponent<PlayerCharacterController>().PlayerCameraRoot;
        }

        /// <summary>
        /// Reads the full blueprint without spawning anything; returns null when the file does not
        /// exist.
        /// </summary>
        public async UniTask<SaveableBlueprintData> LoadBlueprintDataAsync(string blueprintFilePath, CancellationToken token)
        {
            return await _persistenceService.LoadFromFileAsync<SaveableBlueprintData>(blueprintFilePath, token);
        }

        /// <summary>
        /// Reads the same file as metadata only; returns null when the file does not exist.
        /// </summary>
        public async UniTask<SaveableBlueprintMetaData> LoadBlueprintMetaDataAsync(string blueprintFilePath, CancellationToken token)
        {
            return await _persistenceService.LoadFromFileAsync<SaveableBlueprintMetaData>(blueprintFilePath, token);
        }

        public async UniTask LoadAndSpawnAsync(string blueprintFilePath, CancellationToken token)
        {
            // Silently does nothing for an empty path, a running operation or a missing file, so
            // callers get no error in those cases.
            if (!string.IsNullOrEmpty(blueprintFilePath) && !_isBusy && System.IO.File.Exists(blueprintFilePath))
            {
                try
                {
                    // The busy flag is raised before the first await so a second call made during
                    // the delays is rejected.
                    _isBusy = true;
                    OnBeginProgress?.Invoke();

                    NotifyOnProgressChanged(0.01f, false);

                    // Short pause lets listeners show the progress UI before the heavy work
                    // starts.
                    await UniTask.Delay(150, false, PlayerLoopTiming.Update);

                    token.ThrowIfCancellationRequested();
                    var blueprintData = await _persistenceService.LoadFromFileAsync<SaveableBlueprintData>(blueprintFilePath, token);

                    token.ThrowIfCancellationRequested();
                    // Loading logs and swallows most errors itself, but a cancellation of this
                    // token is rethrown and reaches the caller of this method.
                    await LoadBlueprintAsync(blueprintData, _ownerPlayerTransform, token);
                    token.ThrowIfCancellationRequested();


                    NotifyOnProgressChanged(1f, false);
                    await UniTask.Delay(150, false, PlayerLoopTiming.Update);

                    token.ThrowIfCancellationRequested();
                }
                finally
                {
                    // Runs on success, cancellation and failure alike, so listeners always get the
                    // end event and the busy flag is always cleared.
                    OnEndProgress?.Invoke();
                    _isBusy = false;
                }
            }
        }

        /// <summary>
        /// Unlike the load path, every exception including cancellation is caught and logged here,
        /// so callers never see a failed save.
        /// </summary>
        private async UniTask SaveAllAsync(string blueprintFilePath, CancellationToken token)
        {
            if (_isBusy)
            {
                return;
            }

            try
            {
                _isBusy = true;
                OnBeginProgress?.Invoke();

                NotifyOnProgressChanged(0.01f, false);
                await UniTask.Delay(450, false, PlayerLoopTiming.Update, token);

                token.ThrowIfCancellationRequested();
                // Only entities parented under FireworksManager are saved, which is why loaded
                // entities are reparented there.
                var allSaveableEntities = FireworksManager.Instance.GetComponentsInChildren<SaveableEntity>();
                token.ThrowIfCancellationRequested();
                var blueprintData = await ConvertToSerializableBlueprintDataAsync(allSaveableEntities, token);

                token.ThrowIfCancellationRequested();
                // Conversion fills progress up to 0.8, so 0.9 marks the file write.
                NotifyOnProgressChanged(0.9f, false);

                // The file is written on the thread pool, then copied into a timestamped backup.
                await _persistenceService.SaveToFileAsync(blueprintData, blueprintFilePath, token);

                // Create backup copy
                CreateBackup(blueprintFilePath);

                await UniTask.Delay(250, false, PlayerLoopTiming.Update, token);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            finally
            {
                NotifyOnProgressChanged(1f, false);
                // This delay takes no token, so the final 100% display and event still happen
                // after a cancellation.
                await UniTask.Delay(450, false, PlayerLoopTiming.Update);
               
                _isBusy = false;
                OnEndProgress?.Invoke();
            }
        }

        private void CreateBackup(string blueprintFilePath)
        {
            // Backup name is "Backup_" plus the local time as yyyy-MM-dd_HH-mm-ss, then "_" and
            // the original name, e.g. quicksave.json becomes "Backup_<timestamp>_quicksave.json";
            // File.Copy without overwrite throws if that name exists, which SaveAllAsync logs.
            var fileName = "Backup_" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + "_" + System.IO.Path.GetFileName(blueprintFilePath);

            // Backups go into a "Backups" subfolder beside the saved file.
            var dirName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(blueprintFilePath), "Backups");

            if (!System.IO.Directory.Exists(dirName))
            {
                System.IO.Directory.CreateDirectory(dirName);
            }

            System.IO.File.Copy(blueprintFilePath, System.IO.Path.Combine(dirName, fileName));
        }

        public async UniTask SaveAsAsync(string blueprintname, CancellationToken token)
        {
            if (_isBusy)
            {
                return;
            }

            // Example: name "MyShow" becomes "MyShow.json" in the blueprint folder.
            string fullPath = _blueprintFolderPath + "/" + blueprintname + ".json";

            await SaveAllAsync(fullPath, token);
        }

        public void Delete(string blueprintfilePath)
        {
            // Deleting a missing file is a no-op.
            if (System.IO.File.Exists(blueprintfilePath))
            {
                System.IO.File.Delete(blueprintfilePath);
            }
        }

        /// <summary>
        /// Fire-and-forget: the caller cannot await it, but SaveAllAsync catches all exceptions
        /// itself.
        /// </summary>
        public async void QuickSave(CancellationToken token)
        {
            if (_isBusy)
            {
                return;
            }

            await SaveAllAsync(_blueprintQuickSavePath, token);
        }

        /// <summary>
        /// Fire-and-forget: the caller cannot await it or catch a cancellation rethrown from
        /// loading.
        /// </summary>
        public async void QuickLoad(CancellationToken token)
        {
            if (_isBusy)
            {
                return;
            }

            await LoadAndSpawnAsync(_blueprintQuickSavePath, token);
        }

        public async UniTask<string[]> GetBlueprintFilePathsAsync(CancellationToken token)
        {
            string[] filePaths = null;
            // Runs on the thread pool and, with the flag set to true, resumes on the caller's
            // context; creates the blueprint folder on first use.
            await UniTask.RunOnThreadPool(() =>
            {
                if (!System.IO.Directory.Exists(_blueprintFolderPath))
                {
                    System.IO.Directory.CreateDirectory(_blueprintFolderPath);
                }

                // Returns every file directly in the folder, of any extension; files inside the
                // Backups subfolder are not included.
                filePaths = System.IO.Directory.GetFiles(_blueprintFolderPath);
            }, true, token);

            return filePaths;
        }

        /// <summary>
        /// Captures each entity's state while moving the spawn effect across their positions, then
        /// fills in the author, game version, map and timestamp.
        /// </summary>
        private async UniTask<SaveableBlueprintData> ConvertToSerializableBlueprintDataAsync(SaveableEntity[] allSaveableEntities, CancellationToken token)
        {
            var bluePrintData = new SaveableBlueprintData();
            var entities = new List<SaveableEntityData>();

            // how much progress we add by capturing each entity in a progress percentage (0.0 ~ 1.0):
            var progressDeltaForDestroyingEntities = 0.8f / allSaveableEntities.Count();
            // Example: 200 entities add 0.004 each, reaching 0.8; with an empty array the division
            // gives infinity, but the loop never runs to use it.
            var currentProgress = 0f;


            // Effect starts one unit in front of the camera root; this needs OwnerPlayerSpawned to
            // have run first.
            var spawnEffectInstance = InstantiateAndSpawnSpawnEffect(_ownerPlayerTransform.position + (_ownerPlayerTransform.transform.forward * 1f));

            await UniTask.Delay(150, false, PlayerLoopTiming.Update, token);

            for (int i = 0; i < allSaveableEntities.Length; i++)
            {
                var saveableEntity = allSaveableEntities[i];

                try
                {
                    // Calculate progress before doing real work so it goes from 0% to 100% 
                    currentProgress += progressDeltaForDestroyingEntities;
                    NotifyOnProgressChanged(currentProgress, false);

                    // Unity's overloaded null check also catches entities destroyed since they
                    // were collected.
                    if (saveableEntity == null || saveableEntity.gameObject == null)
                    {
                        Debug.LogWarning($"Skipping CaptureState for Entity '{saveableEntity?.EntityInstanceId}' ({saveableEntity?.EntityDefinition.Id})");
                        continue;
                    }

                    // Entities not valid for saving are left out of the file but still move the
                    // effect.
                    if (saveableEntity.IsValidForSaving)
                    {
                        entities.Add(saveableEntity.CaptureState());
                    }

                    // The first entity gets a 0.5 s tween that is awaited; later ones jump
                    // instantly so large saves are not slowed.
                    if (saveableEntity.transform.position != Vector3.zero)
                    {
                        if (i == 0)
                        {
                            await spawnEffectInstance.transform.DOMove(saveableEntity.transform.position, 0.5f)
                                  .WithCancellation(token);
                        }
                        else
                        {
                            spawnEffectInstance.transform.position = saveableEntity.transform.position;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A single failing entity is logged and skipped; the save continues.
                    Debug.LogError($"Entity '{saveableEntity.EntityInstanceId}' failed to capture state blueprint load! Exception: '{ex}'");
                }

                // Yields a frame at i = 0, 10, 20, and so on, to keep the game responsive during
                // large saves.
                if (i % 10 == 0)
                {
                    await UniTask.Yield(token);
                }
            }

            // Author is "Unknown" in the editor or when Steam is not logged on.
            bluePrintData.Author = Application.isEditor || !SteamClient.IsLoggedOn ? "Unknown" : AuthManager.Instance.GetPlayerUsername();
            bluePrintData.GameVersion = Application.version;
            bluePrintData.Map = SceneLoadingManager.Instance.GetCurrentSceneName();
            bluePrintData.Description = $"Amazing show, containing {entities.Count} items!";
            bluePrintData.ModifiedUtc = DateTime.UtcNow;
            bluePrintData.Entities = entities;


            // Effect flies back to three units in front of the camera root before it is despawned.
            await spawnEffectInstance.transform.DOMove(_ownerPlayerTransform.position + (_ownerPlayerTransform.transform.forward * 3f), 0.5f).WithCancellation(token);


            await UniTask.Delay(150, false, PlayerLoopTiming.Update, token);
            await UniTask.Yield(token);
            spawnEffectInstance.gameObject.DestroyOrDespawn();

            return bluePrintData;
        }

        public void OpenBlueprintsFolder() => Application.OpenURL(_blueprintFolderPath);

        /// <summary>
        /// Three phases share one progress bar: destroying existing entities with the same ids
        /// (0.2), spawning and restoring (0.6), and post-activation (0.2).
        /// </summary>
        private async UniTask LoadBlueprintAsync(SaveableBlueprintData blueprintDataToLoad, Transform spawnEffectStartEndPositionTransform, CancellationToken token)
        {
            var spawnEffectInstance = InstantiateAndSpawnSpawnEffect(spawnEffectStartEndPositionTransform.position + (spawnEffectStartEndPositionTransform.transform.forward * 1f));

            try
            {
                // Start is announced, then existing entities are indexed by EntityInstanceId;
                // duplicate ids make that ToDictionary throw, which the general catch logs, ending
                // the load.
                Messenger.Broadcast(new MessengerEventBlueprintStartLoading());

                // First destroy everything that is in the way (if it was respawned during load)
                var allExistingSaveableEntitiesAsDictionairy = FireworksManager.Instance.GetComponentsInChildren<SaveableEntity>().ToDictionary(x => x.EntityInstanceId, x => x);

                var allLoadedEntities = new List<SaveableEntity>();

                var entitiesToLoadAsList = blueprintDataToLoad.Entities.ToList();
                var entityCountToLoad = entitiesToLoadAsList.Count();

                // Example: 1500 entities gives isLongerLoading true, yields only at i = 0 and
                // 1000, and no spawn animation; 500 entities yield after each one and animate.
                bool isLongerLoading = entityCountToLoad > _blueprintLoadingLimitBeforeBoosting;

                var yieldInterval = isLongerLoading ? _blueprintLoadingLimitBeforeBoosting : 1;

                var shouldAnimate = yieldInterval == 1;

                // how much progress we add by destroying each entity in a progress percentage (0.0 ~ 1.0):
                var progressDeltaForDestroyingEntities = 0.2f / entityCountToLoad;
                // Example: 100 entities add 0.002 per removal, so this phase ends at 0.2.
                var currentProgress = 0f;

                foreach (var entityToLoadData in blueprintDataToLoad.Entities)
                {
                    // An existing entity with a blueprint id is removed from the map and
                    // destroyed, so that id is spawned fresh below instead of reused.
                    if (allExistingSaveableEntitiesAsDictionairy.TryGetValue(entityToLoadData.EntityInstanceId, out var foundEntity))
                    {
                        allExistingSaveableEntitiesAsDictionairy.Remove(entityToLoadData.EntityInstanceId);
                        Destroy(foundEntity.gameObject);
                    }

                    // Calculate progress before doing real work so it goes from 0% to 100% 
                    currentProgress += progressDeltaForDestroyingEntities;
                    NotifyOnProgressChanged(currentProgress, isLongerLoading);
                }

                // how much progress we add by instantiating each entity in a progress percentage (0.0 ~ 1.0):
                var progressInstantiatingEntities = 0.6f / entityCountToLoad;

                // Each spawned entity adds 0.6 / count, e.g. 0.006 for 100 entities.
                for (int i = 0; i < blueprintDataToLoad.Entities.Count(); i++)
                {
                    var entityToLoadData = entitiesToLoadAsList[i];

                    try
                    {
                        token.ThrowIfCancellationRequested();

                        if (!allExistingSaveableEntitiesAsDictionairy.TryGetValue(entityToLoadData.EntityInstanceId, out var entityInstance))
                        {
                            // Unknown definition ids are skipped; the continue also skips this
                            // entity's progress step and yield check.
                            var entityDefinitionToSpawn = _entityDefinitionRepository.GetEntityDefinition(entityToLoadData.EntityDefinitionId);

                            if (entityDefinitionToSpawn == null)
                            {
                                continue;
                            }

                            var instantiatedGameObject = FireworksManager.Instance.SpawnForBlueprint(entityDefinitionToSpawn, _zeroVector3, _identityQuaternion, shouldAnimate);

                            // OrNull lets a destroyed Unity object count as null.
                            if (instantiatedGameObject.OrNull() == null)
                            {
                                continue;
                            }

                            entityInstance = instantiatedGameObject.GetComponent<SaveableEntity>();
                        }

                        entityInstance.RestoreState(entityToLoadData);

                        // The kinematic flag read after RestoreState is written back once the
                        // object is network-spawned and reparented; null means the entity has no
                        // Rigidbody.
                        bool? isRigidBodyKinematic = entityInstance.GetComponent<Rigidbody>().OrNull()?.isKinematic;


                        //By waiting a frame the rigidbodies can update there new state made by RestoreState without causing yo jump.
                        await UniTask.WaitForFixedUpdate(token);

                        // Parenting under FireworksManager puts the entity where SaveAllAsync will
                        // find it for the next save.
                        entityInstance.GetComponent<NetworkObject>()?.Spawn();
                        entityInstance.GetComponent<NetworkObject>()?.TrySetParent(FireworksManager.Instance.transform);
                        if (isRigidBodyKinematic != null)
                        {
                            entityInstance.GetComponent<Rigidbody>().isKinematic = (bool)isRigidBodyKinematic;
                        }

                        allLoadedEntities.Add(entityInstance);


                        // Same tween rule as saving: the first entity gets an awaited 1 s move,
                        // the rest jump.
                        if (entityInstance.transform.position != Vector3.zero)
                        {
                            if (i == 0)
                            {
                                await spawnEffectInstance.transform.DOMove(entityInstance.transform.position, 1f)
                                      .WithCancellation(token);
                            }
                            else
                            {
                                spawnEffectInstance.transform.position = entityInstance.transform.position;
                            }
                        }

                        // Update progress bar
                        currentProgress += progressInstantiatingEntities;
                        NotifyOnProgressChanged(currentProgress, isLongerLoading);
                    }
                    catch (Exception ex)
                    {
                        // This also catches cancellations thrown at the top of the try; the
                        // token-aware awaits outside it still end the load.
                        Debug.LogError($"Entity '{entityToLoadData.EntityInstanceId}' failed during blueprint load! Exception: '{ex}'");
                        // Swallow the issue and move on trying to finish loading
                    }

                    // With a yield interval of 1, this waits a frame after every entity; i = 0
                    // always yields.
                    if (i % yieldInterval == 0)
                    {
                        await UniTask.NextFrame(token);
                    }
                }

                await spawnEffectInstance.transform.DOMove(spawnEffectStartEndPositionTransform.position + (spawnEffectStartEndPositionTransform.transform.forward * 3f), 0.5f)
                      .WithCancellation(token);

                await UniTask.Delay(150, false, PlayerLoopTiming.Update, token);
                // The extra physics step lets spawned bodies settle before components are
                // activated.
                await UniTask.WaitForFixedUpdate(token);


                // Divided by the planned count, not the loaded count, so skipped entities leave
                // the bar short. Example: 100 planned, 90 loaded gives 0.2 + 0.54 + 0.18 = 0.92.
                var progressActivatingEntities = 0.2f / entityCountToLoad;
                // PostActivate receives every loaded entity keyed by instance id, so components
                // can resolve links to other entities from the same blueprint.
                var allLoadedEntitiesAsDictionary = allLoadedEntities.ToDictionary(x => x.EntityInstanceId, x => x);

                for (int i = 0; i < allLoadedEntities.Count; i++)
                {
                    token.ThrowIfCancellationRequested();

                    var loadedEntity = allLoadedEntities[i];

                    // Unity's null check catches entities destroyed after spawning; they are
                    // logged and skipped.
                    if (loadedEntity == null)
                    {
                        Debug.LogError($"{nameof(SaveableEntity)} was null (Maybe it was catched by the ObjectCatcher and destroyed?). EntityDefinition Id: '{loadedEntity?.EntityDefinition.Id}'  EntityInstanceId: '{loadedEntity?.EntityInstanceId}'");
                        continue;
                    }

                    // Only entities with a post-activation component do extra work, and only those
                    // can trigger a frame yield.
                    if (loadedEntity.gameObject.GetComponent<ISaveablePostActivatedComponent>() is ISaveablePostActivatedComponent componentToActivate)
                    {
                        componentToActivate.PostActivate(allLoadedEntitiesAsDictionary);

                        if (i % yieldInterval == 0)
                        {
                            await UniTask.NextFrame(token);
                        }
                    }

                    // Update progress bar
                    currentProgress = Mathf.Clamp(currentProgress + progressActivatingEntities, 0f, 1f);
                    // Clamp keeps float rounding from pushing the value past 1.
                    NotifyOnProgressChanged(currentProgress, isLongerLoading);
                }
            }
            catch (OperationCanceledException ex) when (ex.CancellationToken == token)
            {
                // Cancellation from the caller's token propagates; any other exception is logged
                // and swallowed, so LoadAndSpawnAsync still finishes at 100%.
                throw;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            finally
            {
                // The effect is removed and completion is broadcast on every outcome, pairing with
                // the start broadcast.
                spawnEffectInstance.gameObject.DestroyOrDespawn();
                Messenger.Broadcast(new MessengerEventBlueprintCompletedLoading());
            }
        }

        private void NotifyOnProgressChanged(float value, bool isLongerLoading) => OnProgress?.Invoke(new BlueprintProgressEventArgs(value, isLongerLoading));

    }
}
