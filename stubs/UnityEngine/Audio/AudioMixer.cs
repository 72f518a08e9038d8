// Stand-in for Unity's UnityEngine.Audio mixer assets: a mixer keeps its exposed parameters; a group is a named output.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            _parameters[name] = value;
            return true;
        }
    }

    public class AudioMixerGroup : Object
    {
    }
}
