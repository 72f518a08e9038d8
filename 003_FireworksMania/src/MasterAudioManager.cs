/*
 * Turns sound messages into Master Audio calls, after building sound groups at startup from every
 * GameSoundDefinition found in Resources. Start subscribes four message handlers, then runs a
 * coroutine that turns each definition into a dynamic sound group. For groups on buses other than
 * UI and music, it also creates a parameter command driven by listener distance and stores it in a
 * dictionary. On playback a hit in that dictionary sends the sound through the command, using a
 * recycled dummy transform when only a position is given, while a miss plays it directly. The four
 * handlers do nothing once the application is quitting.
 */
using DarkTonic.MasterAudio;
using FireworksMania.Common.Extensions;
using FireworksMania.Common;
using FireworksMania.Core.Definitions;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using QFSW.QC;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FireworksMania
{
    /// <summary>
    /// Only the newest instance is kept in the static _instance; Awake destroys an older one.
    /// </summary>
    public class MasterAudioManager : MonoBehaviour
    {
        [SerializeField]
        private DynamicSoundGroupCreator _dynamicSoundGroupCreatorReferenceForInstancing;
        [SerializeField]
        private AudioListener _fallBackAudioListener;

        private AudioListener _currentAudioListener;
        private bool _isApplicationQuitting;
        private static MasterAudioManager _instance;
        /// <summary>
        /// Filled in TrySetupDynamicSoundGroup and keyed by group name; whether a name is present
        /// decides if a play request goes through its parameter command or plays directly.
        /// </summary>
        private Dictionary<string, ParameterCommand> _realTimeParameterCommandDictionary = new Dictionary<string, ParameterCommand>();
        /// <summary>
        /// Size of the dummy pool; the 257th position-based request reuses dummy 0 and moves it to
        /// the new position.
        /// </summary>
        private readonly int _realtimeCommandMax = 256;
        /// <summary>
        /// Index of the next dummy to hand out; GetNextRealtimeCommandDummy wraps it back to 0.
        /// </summary>
        private int _realtimeCommandCurrent = 0;
        private GameObject[] _realtimeCommandDummyGameObjects;
        private GameObject _realtimeCommandDummyContainer;
        /// <summary>
        /// Weight given to every variation created; it is read once in Start, so later setting
        /// changes do not affect groups already built.
        /// </summary>
        private int _audioWeightAmount;
        /// <summary>
        /// When false, both play handlers skip the parameter command path and always play directly.
        /// </summary>
        private bool EnableDistantMuffling { get; set; } = true;
        public static MasterAudioManager Instance { get { return _instance; } }

        /// <summary>
        /// Sets up the dummy pool here rather than in Start so it exists before any position-based
        /// sound can be requested.
        /// </summary>
        private void Awake()
        {
            // Singleton existence
            if (_instance != null && _instance != this)
            {
                // The old container is destroyed separately because it was marked
                // DontDestroyOnLoad and is not a child of the old manager.
                Destroy(_instance.gameObject);
                Destroy(_instance._realtimeCommandDummyContainer);
            }
            _instance = this;

            _realtimeCommandDummyContainer = new GameObject("RealtimeCommandDummyContainer");
            // Keeps the dummies alive across scene loads, matching sound groups that are also kept
            // across scene changes.
            DontDestroyOnLoad(_realtimeCommandDummyContainer);
            Preconditions.CheckNotNull(_realtimeCommandDummyContainer, this);
            PopulateRealtimeCommandDummies();
            Preconditions.CheckNotNull(_realtimeCommandDummyGameObjects, this);
        }
        /// <summary>
        /// The fallback listener is required; it stays the current listener until a registration
        /// message supplies another.
        /// </summary>
        private void Start()
        {
            Preconditions.CheckNotNull(_fallBackAudioListener, "Missing FallBackAudioListener missing on MasterAudioManager - this is not going to work", this);
            _currentAudioListener = _fallBackAudioListener;

            Messenger.MarkAsPermanent<MessengerEventPlaySound>();
            Messenger.MarkAsPermanent<MessengerEventPlaySoundAtVector3>();
            Messenger.MarkAsPermanent<MessengerEventStopSound>();
            Messenger.MarkAsPermanent<MessengerEventRegisterAudioListener>();

            // Read before the coroutine starts, because StartCoroutine runs LoadBuildInGameSounds
            // up to its yield right away and each variation uses this weight.
            _audioWeightAmount = SettingsManager.Instance.AudioWeightAmount;
            Messenger.AddListener<MessengerEventPlaySound>(PlaySound);
            Messenger.AddListener<MessengerEventPlaySoundAtVector3>(PlaySoundAtVector3);
            Messenger.AddListener<MessengerEventStopSound>(StopSound);
            Messenger.AddListener<MessengerEventRegisterAudioListener>(RegisterActiveAudioListener);

            // Setup the dynamic sound groups
            StartCoroutine(LoadBuildInGameSounds());
        }
        /// <summary>
        /// Creates 256 inactive dummies under the container, each with an AudioTransformTracker;
        /// they serve as the caller transform for parameter commands when a message carries only a
        /// Vector3.
        /// </summary>
        private void PopulateRealtimeCommandDummies()
        {
            _realtimeCommandDummyGameObjects = new GameObject[_realtimeCommandMax];
            for (int i = 0; i < _realtimeCommandDummyGameObjects.Length; i++)
            {
                var dummy = new GameObject($"RealtimeDummy[{i}]");
                dummy.transform.SetParent(_realtimeCommandDummyContainer.transform);
                dummy.SetActive(false);
                dummy.AddComponent<AudioTransformTracker>();
                _realtimeCommandDummyGameObjects[i] = dummy;
            }
        }

        /// <summary>
        /// Hands out dummies round-robin and activates them; nothing here deactivates them again.
        /// Example: with current at 255 it returns dummy 255 and moves to 256; the next call sees
        /// 256 &gt;= 256, resets to 0 and returns dummy 0.
        /// </summary>
        private GameObject GetNextRealtimeCommandDummy()
        {
            if (_realtimeCommandCurrent >= _realtimeCommandMax)
            {
                _realtimeCommandCurrent = 0;
            }
            var dummy = _realtimeCommandDummyGameObjects[_realtimeCommandCurrent];
            dummy.SetActive(true);
            _realtimeCommandCurrent++;
            return dummy;
        }
        /// <summary>
        /// The order matters: children must exist before TryDeleteExistingSounds reads their names,
        /// and old groups must be deleted before CreateItems adds the new ones under the same
        /// names. All work runs before the single yield, so it completes inside the Start call.
        /// </summary>
        private IEnumerator LoadBuildInGameSounds()
        {
            var gameSounds = Resources.LoadAll<GameSoundDefinition>("/");

            var dynamicSoundGroupCreator = Instantiate(_dynamicSoundGroupCreatorReferenceForInstancing);
            dynamicSoundGroupCreator.gameObject.name = "DynamicSoundGroupCreator - BuildInGameSounds";
            // Groups are created only by the explicit CreateItems call below, after every child
            // has been added, and they are kept when scenes change.
            dynamicSoundGroupCreator.createOnAwake = false;
            dynamicSoundGroupCreator.removeGroupsOnSceneChange = false;
            // Copies Master Audio's bus list, so the indices from GetSoundGroupBusIndex refer to
            // the same buses.
            dynamicSoundGroupCreator.groupBuses = MasterAudio.GroupBuses;

            foreach (var soundDef in gameSounds)
            {
                TrySetupDynamicSoundGroup(soundDef, dynamicSoundGroupCreator);
            }
            TryDeleteExistingSounds(dynamicSoundGroupCreator);

            dynamicSoundGroupCreator.CreateItems();

            // Remove our temporary the DynamicSoundGroupCreator after group setup
            Destroy(dynamicSoundGroupCreator.gameObject);

            yield return null;
        }

        /// <summary>
        /// Each child of the creator is named after its definition; any existing Master Audio group
        /// with that name is deleted, with a warning, so the newly built group can take its place.
        /// </summary>
        public void TryDeleteExistingSounds(DynamicSoundGroupCreator dynamicSoundGroupCreator)
        {
            // If a sound by the name exists on master audio object, delete it, we'll replac it
            foreach (Transform child in dynamicSoundGroupCreator.transform)
            {
                if (MasterAudio.GrabGroup(child.gameObject.name, false) != null)
                {
                    Debug.LogWarning($"Deleting sound '{child.gameObject.name}' as a new version was added");
                    MasterAudio.DeleteSoundGroup(child.gameObject.name);
                }
            }
        }

        /// <summary>
        /// A non-null listener replaces the current one and disables the fallback; a null listener
        /// switches back to the fallback and re-enables it. Master Audio is told about the change
        /// in both cases.
        /// </summary>
        private void RegisterActiveAudioListener(MessengerEventRegisterAudioListener arg)
        {
            if (_isApplicationQuitting)
            {
                return;
            }

            if (arg.AudioListener != null)
            {
                if (_currentAudioListener != null)
                {
                    _currentAudioListener.enabled = false;
                }
                _currentAudioListener = arg.AudioListener;
                _currentAudioListener.enabled = true;
                _fallBackAudioListener.enabled = false;

                MasterAudio.AudioListenerChanged(_currentAudioListener);
                return;
            }

            _currentAudioListener = _fallBackAudioListener;
            _fallBackAudioListener.enabled = true;

            MasterAudio.AudioListenerChanged(_fallBackAudioListener);
        }

        /// <summary>
        /// The command's elements are shared by every play of that group, so the delay set here
        /// stays on them until the next request overwrites it.
        /// </summary>
        private void PlaySoundAtVector3(MessengerEventPlaySoundAtVector3 message)
        {
            if (_isApplicationQuitting)
            {
                return;
            }

            var delayInSeconds = 0f;
            if (message.DelayBasedOnDistanceToListener)
            {
                // Uses the current listener, which Start sets, so messages handled before Start
                // would have no listener to measure from.
                delayInSeconds = CalculateDelayInSeconds(message.SourcePosition, _currentAudioListener.transform.position);
            }

            // Should probably find another way to do this as its pretty expensive having to play every sound as a real time parameter command
            // but I can't figure out how to figure out the velocity of the audiosource so the doppler bits work

            if (EnableDistantMuffling && _realTimeParameterCommandDictionary.TryGetValue(message.SoundGroupName, out var command))
            {
                // Only position-based requests need a dummy, because the parameter command has to
                // be invoked with a transform.
                var dummyGameObject = GetNextRealtimeCommandDummy();
                foreach (var element in command.Elements)
                {
                    element.DelaySound = delayInSeconds;
                }
                dummyGameObject.transform.position = message.SourcePosition;
                MasterAudio.InvokeParameterCommand(message.SoundGroupName, dummyGameObject.transform);
                return;
            }

            MasterAudio.PlaySound3DAtVector3AndForget(message.SoundGroupName, message.SourcePosition, delaySoundTime: delayInSeconds);
        }

        /// <summary>
        /// Plays at the listener's position with no delay, so the sound is heard as if at the
        /// player.
        /// </summary>
        private void PlaySoundAtPlayer([GameSoundName] string gameSoundName)
        {
            MasterAudio.PlaySound3DAtVector3AndForget(gameSoundName, _currentAudioListener.transform.position);
        }

        private void ListPossibleSounds()
        {
            foreach (var groupName in MasterAudio.Instance.GroupNames)
            {
                Debug.Log(groupName);
            }
        }

        /// <summary>
        /// Works like PlaySoundAtVector3 but uses the sender's own transform, so no dummy is
        /// needed; the command path also forces each element to spawn at the caller's location.
        /// </summary>
        private void PlaySound(MessengerEventPlaySound message)
        {
            if (_isApplicationQuitting)
            {
                return;
            }

            var delayInSeconds = 0f;
            if (message.DelayBasedOnDistanceToListener)
            {
                delayInSeconds = CalculateDelayInSeconds(message.SourceTransform.position, _currentAudioListener.transform.position);
            }

            // Should probably find another way to do this as its pretty expensive having to play every sound as a real time parameter command
            // but I can't figure out how to figure out the velocity of the audiosource so the doppler bits work
            if (EnableDistantMuffling && _realTimeParameterCommandDictionary.TryGetValue(message.SoundGroupName, out var command))
            {
                foreach (var element in command.Elements)
                {
                    element.DelaySound = delayInSeconds;
                    element.SoundSpawnLocationMode = MasterAudio.SoundSpawnLocationMode.CallerLocation;
                }
                MasterAudio.InvokeParameterCommand(message.SoundGroupName, message.SourceTransform);
                return;
            }

            // FollowTransform only matters on the direct path; the command path above ignores it.
            if (message.FollowTransform)
            {
                MasterAudio.PlaySound3DFollowTransformAndForget(message.SoundGroupName, message.SourceTransform, delaySoundTime: delayInSeconds);
                return;
            }

            MasterAudio.PlaySound3DAtTransformAndForget(message.SoundGroupName, message.SourceTransform, delaySoundTime: delayInSeconds);
        }
        /// <summary>
        /// Treats one world unit as one metre. Example: a source 686 units from the listener gives
        /// 686 / 343 = 2 seconds of delay.
        /// </summary>
        private float CalculateDelayInSeconds(Vector3 sourcePosition, Vector3 listenerPosition)
        {
            //Assumptions for number used: 1. speed of light / sound, 2. SourcePosition is at the propagation point of the wave
            const float speedOfSound = 343f;
            return Vector3.Distance(sourcePosition, listenerPosition) / speedOfSound;
        }
        private void StopSound(MessengerEventStopSound message)
        {
            if (_isApplicationQuitting)
            {
                return;
            }

            // Stops only this group's sounds that were started on the given transform.
            MasterAudio.StopSoundGroupOfTransform(message.SourceTransform, message.SoundGroupName);
        }

        /// <summary>
        /// Lets handlers ignore messages that arrive while the application shuts down.
        /// </summary>
        private void OnApplicationQuit()
        {
            _isApplicationQuitting = true;
        }

        /// <summary>
        /// Does nothing for a null definition or one without clips. Otherwise it adds a child group
        /// named after the definition, adds one variation per usable clip and, for buses other than
        /// UI and music, creates the distance-driven parameter command once per group name.
        /// </summary>
        public void TrySetupDynamicSoundGroup(GameSoundDefinition gameSoundDef, DynamicSoundGroupCreator dynamicSoundGroupCreator)
        {
            if (gameSoundDef != null && gameSoundDef.AudioVariationClips != null && gameSoundDef.AudioVariationClips.Any())
            {
                var go = new GameObject();
                go.name = gameSoundDef.name;
                go.transform.parent = dynamicSoundGroupCreator.transform;

                var dynamicSoundGroup = go.AddComponent<DynamicSoundGroup>();
                // Bus index comes from the fixed mapping in GetSoundGroupBusIndex.
                dynamicSoundGroup.busIndex = GetSoundGroupBusIndex(gameSoundDef.SoundBus);
                dynamicSoundGroup.isUsingOcclusion = true;
                dynamicSoundGroup.curVariationMode = MasterAudioGroup.VariationMode.Normal;
                dynamicSoundGroup.limitPolyphony = false;
                dynamicSoundGroup.voiceLimitCount = 5;
                dynamicSoundGroup.limitMode = MasterAudioGroup.LimitMode.FrameBased;
                dynamicSoundGroup.limitPerXFrames = 5;
                dynamicSoundGroup.groupMasterVolume = gameSoundDef.Volume;
                dynamicSoundGroup.useClipAgePriority = true;
                dynamicSoundGroup.retriggerPercentage = 0;


                foreach (var variation in gameSoundDef.AudioVariationClips)
                {
                    // Entries that OrNull reports as null are logged and skipped, so a definition
                    // whose clips are all missing still yields a group with no variations.
                    if (variation.OrNull() == null)
                    {
                        Debug.LogError($"AudioClip is missing on GameSoundDefinition '{gameSoundDef.name}'");
                        continue;
                    }
                    var variationGameObject = new GameObject();
                    // Example: a definition "Boom" with clip "boom01" gives a child named
                    // "Boom_boom01_variation".
                    variationGameObject.name = gameSoundDef.name + "_" + variation.name + "_variation";
                    var variationAudioSource = variationGameObject.AddComponent<AudioSource>();
                    variationGameObject.transform.parent = go.transform;
                    var variationGroup = variationGameObject.AddComponent<DynamicGroupVariation>();
                    variationGroup.weight = _audioWeightAmount;
                    variationGroup.VarAudio.playOnAwake = false;
                    variationGroup.VarAudio.clip = variation;
                    variationGroup.VarAudio.loop = gameSoundDef.Loop;
                    variationGroup.VarAudio.minDistance = gameSoundDef.MinDistance;
                    variationGroup.VarAudio.maxDistance = gameSoundDef.MaxDistance;
                    variationGroup.VarAudio.RealisticRolloff();

                    (float pitchMin, float pitchMax) = (gameSoundDef.RandomPitchMin, gameSoundDef.RandomPitchMax);
                    // Random pitch is turned on only if either bound is non-zero; when both are 0
                    // the variation keeps its defaults.
                    if (pitchMin != 0f || pitchMax != 0f)
                    {
                        variationGroup.useRandomPitch = true;
                        variationGroup.randomPitchMin = pitchMin;
                        variationGroup.randomPitchMax = pitchMax;
                    }
                    (float fadeIn, float fadeOut) = (gameSoundDef.FadeInTime, gameSoundDef.FadeOutTime);
                    // Fades follow the same rule: both times at 0 leaves fades off.
                    if (fadeIn != 0f || fadeOut != 0f)
                    {
                        variationGroup.useFades = true;
                        variationGroup.fadeInTime = gameSoundDef.FadeInTime;
                        variationGroup.fadeOutTime = gameSoundDef.FadeOutTime;
                    }
                    dynamicSoundGroup.groupVariations.Add(variationGroup);
                }
                
                // Setup Realtim parameter command for muffling sounds in general and with occlusion layer
                if (gameSoundDef.SoundBus == SoundBusGroups.UISounds || gameSoundDef.SoundBus == SoundBusGroups.Music)
                {
                    return;
                }

                // Already added existing
                if (_realTimeParameterCommandDictionary.ContainsKey(dynamicSoundGroup.name))
                {
                    return;
                }
                // These constants shape the curve. Its points are (0, 22000), (0 + 600 / 4 = 150,
                // 22000 × 0.4 = 8800), (600, 650) and (20000, 650 × 0.3 = 195): a steep fall over
                // the first 600 and a slow one after that.
                const float minX = 0.0f;
                const float midX = 600f;
                const float maxY = 22000f;
                const float minY = 650;
                var curve = new AnimationCurve(new Keyframe(minX, maxY), new Keyframe(minX + (midX - minX) / 4f, maxY * 0.4f),
                    new Keyframe(midX, minY), new Keyframe(20000f, minY * 0.3f));
                // Only the first two keys get flattened tangents; the later keys keep their
                // default tangents.
                curve.SmoothTangents(0, 0f);
                curve.SmoothTangents(1, 0f);
                // The command is driven by listener distance over the definition's MinDistance to
                // MaxDistance.
                var realTimeParam = MasterAudio.CreateRealTimeParameterCommand(dynamicSoundGroup.name, "[Listener Distance]", false, gameSoundDef.MinDistance, gameSoundDef.MaxDistance,
                    false, true);
                // A null result stores nothing, so that group falls back to direct playback.
                if (realTimeParam != null)
                {
                    MasterAudio.CreateParameterCommandElement(realTimeParam, $"{dynamicSoundGroup.name} element", $"{dynamicSoundGroup.name} variant", false, false,
                        EventSounds.VariationType.PlaySpecific, dynamicSoundGroup.name, 1f, false, 0f,
                        0f, 0f, 0f, 0f, 0f, MasterAudio.SoundSpawnLocationMode.CallerLocation,
                        false, false, null, false, null,
                        false, true, curve, false,
                        null, 1f, true);
                    // Stored under the same name that play messages use as SoundGroupName, which
                    // is how the handlers find it.
                    _realTimeParameterCommandDictionary.TryAdd(dynamicSoundGroup.name, realTimeParam);
                }
            }
        }

        /// <summary>
        /// Fixed indices into the bus list copied from Master Audio: UI 3, music 5, world 6, any
        /// other value 4. Reordering those buses would change where groups are routed.
        /// </summary>
        private int GetSoundGroupBusIndex(SoundBusGroups soundBus)
        {
            return soundBus switch
            {
                SoundBusGroups.UISounds => 3,
                SoundBusGroups.Music => 5,
                SoundBusGroups.WorldSounds => 6,
                _ => 4,
            };
        }
    }
}
