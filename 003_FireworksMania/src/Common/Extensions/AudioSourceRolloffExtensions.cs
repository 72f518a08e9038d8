using System.Collections.Generic;
using UnityEngine;

namespace FireworksMania.Common.Extensions
{
    public static class AudioSourceRolloffExtensions
    {
        /// <summary>
        /// Sets a custom rolloff that follows the inverse distance law (full volume up to
        /// minDistance, half at twice the distance, and so on) and then fades to silence at
        /// maxDistance, so a sound does not stop abruptly at its max distance.
        /// </summary>
        public static void RealisticRolloff(this AudioSource audioSource)
        {
            var minDistance = Mathf.Max(audioSource.minDistance, 0.01f);
            var maxDistance = Mathf.Max(audioSource.maxDistance, minDistance * 2f);

            // The curve's time axis is the distance as a fraction of maxDistance.
            var keys = new List<Keyframe> { new Keyframe(0f, 1f) };
            for (var distance = minDistance; distance < maxDistance; distance *= 2f)
            {
                keys.Add(new Keyframe(distance / maxDistance, minDistance / distance));
            }
            keys.Add(new Keyframe(1f, 0f));

            audioSource.rolloffMode = AudioRolloffMode.Custom;
            audioSource.SetCustomCurve(AudioSourceCurveType.CustomRolloff, new AnimationCurve(keys.ToArray()));
        }
    }
}
