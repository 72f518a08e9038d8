/*
 * Estimates how loud an AudioSource is right now as the root mean square of the clip samples at
 * its playhead, or 0 when it is not playing or has no clip.
 */
using UnityEngine;

namespace FireworksMania.Common
{
    public static class AudioSourceExtensionMethods
    {
        /// <summary>
        /// One buffer shared by every call and every AudioSource, so each call overwrites the
        /// samples read by the call before.
        /// </summary>
        private static float[] samplesGetCurrentLoudness = new float[512];

        public static float GetCurrentLoudness(this AudioSource audioSource)
        {
            if (!audioSource.isPlaying || audioSource.clip == null)
            {
                return 0;
            }

            audioSource.clip.GetData(samplesGetCurrentLoudness, audioSource.timeSamples);

            float sum = 0;

            for (int i = 0; i < samplesGetCurrentLoudness.Length; i += 2)
            {
                sum += samplesGetCurrentLoudness[i] * samplesGetCurrentLoudness[i];
            }

            // Only the 256 even-indexed samples were summed, so the mean divides by 512 / 2 = 256.
            return Mathf.Sqrt(sum / (samplesGetCurrentLoudness.Length / 2));
        }
    }
}
