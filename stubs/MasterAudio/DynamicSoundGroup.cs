// Stand-in for DarkTonic Master Audio's components (DynamicSoundGroupCreator, DynamicSoundGroup, DynamicGroupVariation, AudioTransformTracker, AmbientSound): hold what their callers set; CreateItems registers the creator's child groups in Master Audio.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class DynamicSoundGroupCreator : MonoBehaviour
    {
        /// <summary>
        /// Nothing here acts on this flag or on removeGroupsOnSceneChange. Groups exist only once
        /// CreateItems is called, unlike Master Audio, which creates them itself.
        /// </summary>
        public bool createOnAwake = true;
        public bool removeGroupsOnSceneChange = true;
        public List<GroupBus> groupBuses = new List<GroupBus>();

        public void CreateItems()
        {
            foreach (Transform child in transform)
            {
                DynamicSoundGroup group = child.GetComponent<DynamicSoundGroup>();
                if (group)
                {
                    MasterAudio.CreateSoundGroup(group);
                }
            }
        }
    }

    public class DynamicSoundGroup : MonoBehaviour
    {
        public int busIndex;
        public bool isUsingOcclusion;
        public MasterAudioGroup.VariationMode curVariationMode;
        public bool limitPolyphony;
        public int voiceLimitCount;
        public MasterAudioGroup.LimitMode limitMode;
        public int limitPerXFrames;
        public float groupMasterVolume = 1f;
        public bool useClipAgePriority;
        public int retriggerPercentage;
        public List<DynamicGroupVariation> groupVariations = new List<DynamicGroupVariation>();
    }

    public class DynamicGroupVariation : MonoBehaviour
    {
        public int weight = 1;
        public bool useRandomPitch;
        public float randomPitchMin;
        public float randomPitchMax;
        public bool useFades;
        public float fadeInTime;
        public float fadeOutTime;

        // The variation plays through the AudioSource on its own GameObject.
        public AudioSource VarAudio => GetComponent<AudioSource>();
    }

    public class AudioTransformTracker : MonoBehaviour
    {
    }

    public class AmbientSound : MonoBehaviour
    {
    }
}
