/*
 * Parses and compares version texts. ModVersion reads three dot-separated numbers for the mod
 * tools, and UnityVersion reads a Unity editor version into five ordered numbers. Both compare
 * part by part from most to least significant, where the first differing part decides and equal
 * versions count as same-or-lower. ModVersion.Parse turns malformed parts into 0 instead of
 * failing, while UnityVersion.Parse throws FormatException when the text does not start like a
 * Unity version.
 */
using System;
using System.Text.RegularExpressions;

namespace UMod
{
    /// <summary>
    /// A three part version number (major.minor.revision) of the mod tools that built a mod.
    /// </summary>
    public abstract class ModVersion
    {
        public abstract int MajorVersion { get; }

        public abstract int MinorVersion { get; }

        public abstract int RevisionVersion { get; }

        /// <summary>
        /// Reads "major.minor.revision"; a missing or non-numeric part counts as 0.
        /// </summary>
        public static ModVersion Parse(string version)
        {
            // Null reads as empty, giving 0.0.0, and any parts beyond the third are ignored.
            string[] parts = (version ?? string.Empty).Split('.');
            return new ParsedModVersion(ParsePart(parts, 0), ParsePart(parts, 1), ParsePart(parts, 2));
        }

        /// <summary>
        /// For example, 1.4.0 against 1.3.9: the majors tie and minor 4 is greater than 3, so the
        /// result is false.
        /// </summary>
        public bool IsSameVersionOrLower(ModVersion other)
        {
            if (MajorVersion != other.MajorVersion)
                return MajorVersion < other.MajorVersion;
            if (MinorVersion != other.MinorVersion)
                return MinorVersion < other.MinorVersion;
            return RevisionVersion <= other.RevisionVersion;
        }

        private static int ParsePart(string[] parts, int index)
        {
            if (index >= parts.Length)
                return 0;
            // Only the leading digits count, so "3-beta" gives 3 and "x" gives 0. A digit run too
            // large for int makes int.Parse throw OverflowException.
            Match digits = Regex.Match(parts[index].Trim(), @"^\d+");
            return digits.Success ? int.Parse(digits.Value) : 0;
        }

        private sealed class ParsedModVersion : ModVersion
        {
            private readonly int major;
            private readonly int minor;
            private readonly int revision;

            public ParsedModVersion(int major, int minor, int revision)
            {
                this.major = major;
                this.minor = minor;
                this.revision = revision;
            }

            public override int MajorVersion { get { return major; } }

            public override int MinorVersion { get { return minor; } }

            public override int RevisionVersion { get { return revision; } }
        }
    }

    /// <summary>
    /// Base of a fixed version declared as its own type.
    /// </summary>
    public abstract class ModVersion<T> : ModVersion where T : ModVersion<T>
    {
    }

    /// <summary>
    /// A Unity editor version such as "2022.3.10f1".
    /// </summary>
    public sealed class UnityVersion
    {
        /// <summary>
        /// Always five numbers (major, minor, patch, release kind and build), since only Parse
        /// builds instances.
        /// </summary>
        private readonly int[] parts;

        private UnityVersion(int[] parts)
        {
            this.parts = parts;
        }

        /// <summary>
        /// Throws FormatException when the text is not a Unity version.
        /// </summary>
        public static UnityVersion Parse(string version)
        {
            // Anchored only at the start, so any text after the build number is ignored.
            Match match = Regex.Match(version ?? string.Empty, @"^(\d+)\.(\d+)\.(\d+)(?:([abfp])(\d+))?");
            if (!match.Success)
                throw new FormatException(string.Format("'{0}' is not a Unity version", version));

            // The letters a, b, f and p map to 0 through 3, and a missing letter counts as f (2).
            // So "2022.3.10f1" gives 2022, 3, 10, 2, 1, and a "b" build of the same version sorts
            // below it.
            int release = match.Groups[4].Success ? "abfp".IndexOf(match.Groups[4].Value, StringComparison.Ordinal) : 2;
            int build = match.Groups[5].Success ? int.Parse(match.Groups[5].Value) : 0;
            return new UnityVersion(new[] { int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value), release, build });
        }

        public bool IsSameVersionOrLower(UnityVersion other)
        {
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i] != other.parts[i])
                    return parts[i] < other.parts[i];
            }
            // Every part is equal, so the versions are the same.
            return true;
        }
    }
}
