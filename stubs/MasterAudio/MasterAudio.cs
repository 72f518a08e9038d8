// Stand-in for DarkTonic Master Audio (DarkTonic.MasterAudio.MasterAudio and its small types): keeps the registry of sound groups, buses and parameter commands that its callers create, list and delete, and what was asked to play or stop; audio output is not rebuilt, so nothing is heard.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
        public enum SoundSpawnLocationMode
        {
            MasterAudioLocation,
            CallerLocation,
            AttachToCaller
        }

        private static MasterAudio _instance;
        private readonly Dictionary<string, MasterAudioGroup> _groups = new Dictionary<string, MasterAudioGroup>();
        private readonly Dictionary<string, ParameterCommand> _commands = new Dictionary<string, ParameterCommand>();

        /// <summary>The sounds asked for, oldest first: the group, where it plays, the transform it follows (if any) and its delay.</summary>
        public readonly List<(string group, Vector3 position, Transform follows, float delay)> playedSounds = new List<(string, Vector3, Transform, float)>();

        /// <summary>The groups asked to stop, with the transform they were stopped on.</summary>
        public readonly List<(string group, Transform transform)> stoppedSounds = new List<(string, Transform)>();

        public List<GroupBus> groupBuses = new List<GroupBus>();

        public static MasterAudio Instance
        {
            get
            {
                if (!_instance)
                {
                    _instance = FindObjectOfType<MasterAudio>();
                }

                return _instance;
            }
        }

        public static List<GroupBus> GroupBuses => Instance ? Instance.groupBuses : new List<GroupBus>();

        public List<string> GroupNames => new List<string>(_groups.Keys);

        public static MasterAudioGroup GrabGroup(string groupName, bool logIfMissing = true)
        {
            if (Instance && Instance._groups.TryGetValue(groupName, out MasterAudioGroup group))
            {
                return group;
            }

            if (logIfMissing)
            {
                Debug.LogError($"Could not grab Sound Group '{groupName}' because it does not exist in this scene.");
            }

            return null;
        }

        public static void DeleteSoundGroup(string groupName)
        {
            if (Instance)
            {
                Instance._groups.Remove(groupName);
            }
        }

        internal static void CreateSoundGroup(DynamicSoundGroup source)
        {
            if (!Instance)
            {
                Debug.LogError($"No Master Audio in the scene: Sound Group '{source.name}' is not created.");
                return;
            }

            if (Instance._groups.ContainsKey(source.name))
            {
                Debug.LogWarning($"Sound Group '{source.name}' already exists: the new one is not created.");
                return;
            }

            var group = new MasterAudioGroup(source.name, source.busIndex, source.groupMasterVolume);
            foreach (DynamicGroupVariation variation in source.groupVariations)
            {
                // Only clip references are kept. The variations' weights, random pitch and fades
                // are dropped, as are the group's polyphony and retrigger settings, all of which
                // Master Audio applies.
                group.clips.Add(variation.VarAudio ? variation.VarAudio.clip : null);
            }

            Instance._groups.Add(source.name, group);
        }

        /// <summary>
        /// Does nothing in this stub, not even clearing playedSounds, where Master Audio stops
        /// every playing sound.
        /// </summary>
        public static void StopEverything()
        {
        }

        public static void AudioListenerChanged(AudioListener listener)
        {
        }

        private static void Play(string sType, Vector3 position, Transform follows, float delaySoundTime)
        {
            if (Instance) Instance.playedSounds.Add((sType, position, follows, delaySoundTime));
        }

        /// <summary>
        /// Volume, pitch and variation name are ignored in this stub and only group, position and
        /// delay are recorded, whereas Master Audio plays the sound with them.
        /// </summary>
        public static void PlaySound3DAtVector3AndForget(string sType, Vector3 sourcePosition, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
            => Play(sType, sourcePosition, null, delaySoundTime);

        public static void PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
            => Play(sType, sourceTrans.position, null, delaySoundTime);

        public static void PlaySound3DFollowTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
            => Play(sType, sourceTrans.position, sourceTrans, delaySoundTime);

        public static void StopSoundGroupOfTransform(Transform sourceTrans, string sType)
        {
            if (Instance) Instance.stoppedSounds.Add((sType, sourceTrans));
        }

        // Plays each element of the command at the caller, following it when the element is attached to the caller.
        public static void InvokeParameterCommand(string commandName, Transform sourceTrans)
        {
            if (!Instance || !Instance._commands.TryGetValue(commandName, out ParameterCommand command)) return;
            foreach (ParameterCommandElement element in command.Elements)
            {
                Play(element.SoundType, sourceTrans.position, element.SoundSpawnLocationMode == SoundSpawnLocationMode.AttachToCaller ? sourceTrans : null, element.DelaySound);
            }
        }

        public static ParameterCommand CreateRealTimeParameterCommand(string commandName, string parameterName, bool option, float minValue, float maxValue, bool option2, bool option3)
        {
            var command = new ParameterCommand(commandName, parameterName, minValue, maxValue);
            if (Instance) Instance._commands[commandName] = command;
            return command;
        }

        public static ParameterCommandElement CreateParameterCommandElement(ParameterCommand command, string elementName, string variationName,
            bool option1, bool option2, EventSounds.VariationType variationType, string soundType, float volume, bool option3, float delaySound,
            float value1, float value2, float value3, float value4, float value5, SoundSpawnLocationMode soundSpawnLocationMode,
            bool option4, bool option5, string reference1, bool option6, string reference2, bool option7, bool option8, AnimationCurve curve,
            bool option9, string reference3, float value6, bool option10)
        {
            var element = new ParameterCommandElement
            {
                ElementName = elementName,
                SoundType = soundType,
                VariationType = variationType,
                Volume = volume,
                DelaySound = delaySound,
                SoundSpawnLocationMode = soundSpawnLocationMode,
                Curve = curve
            };
            command.Elements.Add(element);
            return element;
        }
    }

    // A sound group registered in Master Audio.
    public class MasterAudioGroup
    {
        public enum VariationMode
        {
            Normal,
            LoopedChain,
            Dialog
        }

        public enum LimitMode
        {
            None,
            FrameBased,
            TimeBased
        }

        public readonly string name;
        public readonly int busIndex;
        public readonly float groupMasterVolume;
        public readonly List<AudioClip> clips = new List<AudioClip>();

        public MasterAudioGroup(string name, int busIndex, float groupMasterVolume)
        {
            this.name = name;
            this.busIndex = busIndex;
            this.groupMasterVolume = groupMasterVolume;
        }
    }

    [Serializable]
    public class GroupBus
    {
        public float volume = 1f;
    }

    public class ParameterCommand
    {
        public readonly string CommandName;
        public readonly string ParameterName;
        public readonly float MinValue;
        public readonly float MaxValue;
        public readonly List<ParameterCommandElement> Elements = new List<ParameterCommandElement>();

        public ParameterCommand(string commandName, string parameterName, float minValue, float maxValue)
        {
            CommandName = commandName;
            ParameterName = parameterName;
            MinValue = minValue;
            MaxValue = maxValue;
        }
    }

    public class ParameterCommandElement
    {
        public string ElementName;
        public string SoundType;
        public EventSounds.VariationType VariationType;
        public float Volume;
        public float DelaySound;
        public MasterAudio.SoundSpawnLocationMode SoundSpawnLocationMode;
        public AnimationCurve Curve;
    }

    public class EventSounds : MonoBehaviour
    {
        public enum VariationType
        {
            PlayRandom,
            PlaySpecific
        }
    }

    // Marks a string field that names a sound group.
    public class SoundGroupAttribute : PropertyAttribute
    {
    }
}
