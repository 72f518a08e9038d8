/*
 * Holds one firing cue entry: a module index, a cue index and a time in seconds. Each value is
 * changed only through the methods below, which clamp the new value and then raise OnUpdated so
 * listeners can refresh.
 */
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using System;
using UnityEngine;

namespace FireworksMania.FiringSystem
{
    public class FiringSystemSequenceItem
    {
        public int ModuleIndex { get; private set; }
        public int CueIndex { get; private set; }
        public float Time { get; private set; }

        /// <summary>
        /// Raised after every change method, even when clamping leaves the value unchanged.
        /// </summary>
        public event Action OnUpdated;

        /// <summary>
        /// Values are stored exactly as given; only the change methods apply the clamps.
        /// </summary>
        public FiringSystemSequenceItem(int moduleIndex, int cueIndex, float time)
        {
            ModuleIndex = moduleIndex;
            CueIndex = cueIndex;
            Time = time;
        }

        public void IncreaseModuleIndex()
        {
            // Kept in 1..MAX_MODULE_INDEX, so increasing at the limit leaves the value unchanged.
            ModuleIndex = Mathf.Clamp(ModuleIndex + 1, 1, SettingsManager.MAX_MODULE_INDEX);
            OnUpdated?.Invoke();
        }
 
        public void DecreaseModuleIndex()
        {
            ModuleIndex = Mathf.Clamp(ModuleIndex - 1, 1, SettingsManager.MAX_MODULE_INDEX);
            OnUpdated?.Invoke();
        }

        public void IncreaseCueIndex()
        {
            CueIndex = Mathf.Clamp(CueIndex + 1, 1, SettingsManager.MAX_CUE_INDEX);
            OnUpdated?.Invoke();
        }

        public void DecreaseCueIndex()
        {
            CueIndex = Mathf.Clamp(CueIndex - 1, 1, SettingsManager.MAX_CUE_INDEX);
            OnUpdated?.Invoke();
        }

        public void IncreaseSequenceTime(float time)
        {
            // Floored at 0 with no real upper limit; for example, Time 0.5 decreased by 2 becomes
            // 0 rather than -1.5.
            Time = Mathf.Clamp(Time + time, 0, float.MaxValue);
            OnUpdated?.Invoke();
        }

        public void DecreaseSequenceTime(float time)
        {
            Time = Mathf.Clamp(Time - time, 0, float.MaxValue);
            OnUpdated?.Invoke();
        }

        public void SetSequenceTime(float time)
        {
            Time = Mathf.Clamp(time, 0, float.MaxValue);
            OnUpdated?.Invoke();
        }
    }
}
