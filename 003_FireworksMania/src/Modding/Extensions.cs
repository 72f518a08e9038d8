/*
 * Extension that tells whether a mod.io profile has a tag named "map", matching case-insensitively
 * by lowercasing each tag name.
 */
using System.Linq;
using ModIO;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace FireworksMania.Modding
{
    static class Extensions
    {
        public static bool IsMapMod(this ModProfile modProfile)
        {
            var tags = modProfile.tags.Select(x => x.name.ToLower()).ToHashSet();
            return tags.Contains("map");
        }
    }
}
