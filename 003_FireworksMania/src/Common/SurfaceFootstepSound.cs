/*
 * Serializable pairing of a physics material with a footstep sound; PlayerFootstepController
 * builds its lookup keyed by the material's name.
 */
using FireworksMania.Core.Definitions;
using UnityEngine;

namespace FireworksMania.Common
{
    [System.Serializable]
    public class SurfaceFootstepSound
    {
        [SerializeField] private PhysicsMaterial _material;
        [SerializeField] private GameSoundDefinition _sound;

        public PhysicsMaterial Material => _material;
        public GameSoundDefinition SoundDefinition => _sound;
    }
}
