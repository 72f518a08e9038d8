// Stand-in for Tayx Graphy's performance overlay (Tayx.Graphy.GraphyManager): holds whether the overlay is on and which of its modes shows; there is no drawing.
using UnityEngine;

namespace Tayx.Graphy
{
    public class GraphyManager : MonoBehaviour
    {
        public enum ModulePreset
        {
            FpsBasic,
            FpsFull,
            FpsFullRamFull,
            FpsFullRamFullAudioFull,
            FpsFullRamFullAudioFullAdvancedFull
        }

        public static GraphyManager Instance { get; private set; }

        public bool IsActive { get; private set; } = true;
        public ModulePreset CurrentPreset { get; private set; } = ModulePreset.FpsBasic;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void ToggleActive()
        {
            IsActive = !IsActive;
        }

        public void ToggleModes()
        {
            CurrentPreset = (ModulePreset)(((int)CurrentPreset + 1) % System.Enum.GetValues(typeof(ModulePreset)).Length);
        }
    }
}
