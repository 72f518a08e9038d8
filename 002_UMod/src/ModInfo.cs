using System;
using System.Text;

namespace UMod
{
    /// <summary>
    /// The name and version of a mod, as read from its mod info or from a reference to it.
    /// </summary>
    public interface IModNameInfo
    {
        string ModName { get; }

        string ModVersion { get; }
    }

    /// <summary>
    /// Describes a mod: what it is, who made it, what it holds and what it needs.
    /// </summary>
    public interface IModInfo
    {
        IModNameInfo NameInfo { get; }

        string ModAuthor { get; }

        string ModToolsVersion { get; }

        string ModCoreVersion { get; }

        string ModUnityVersion { get; }

        IModNameInfo[] ReferenceInfo { get; }

        ModContentMask GetModContentMask();

        ModIdentifier GetModUniqueIdentifier();
    }

    public sealed class ModNameInfo : IModNameInfo
    {
        public string ModName { get; }

        public string ModVersion { get; }

        public ModNameInfo(string modName, string modVersion)
        {
            ModName = modName;
            ModVersion = modVersion;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", ModName, ModVersion);
        }
    }

    /// <summary>
    /// The kinds of content a mod holds. A map mod has only MapContent (4).
    /// </summary>
    [Flags]
    public enum ModContentMask
    {
        None = 0,
        Assets = 1,
        Scenes = 2,
        MapContent = 4,
        Scripts = 8
    }

    /// <summary>
    /// The unique identifier a mod is built with. Two identifiers are equal when their bytes are.
    /// </summary>
    public sealed class ModIdentifier : IEquatable<ModIdentifier>
    {
        private readonly byte[] identifier;

        public ModIdentifier(byte[] identifier)
        {
            this.identifier = identifier ?? new byte[0];
        }

        /// <summary>
        /// The identifier as lower-case hex text.
        /// </summary>
        public string FriendlyIdentifier
        {
            get
            {
                StringBuilder text = new StringBuilder(identifier.Length * 2);
                foreach (byte b in identifier)
                    text.Append(b.ToString("x2"));
                return text.ToString();
            }
        }

        public bool Equals(ModIdentifier other)
        {
            if (ReferenceEquals(other, null))
                return false;
            return ((ReadOnlySpan<byte>)identifier).SequenceEqual(other.identifier);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ModIdentifier);
        }

        public override int GetHashCode()
        {
            return FriendlyIdentifier.GetHashCode();
        }

        public override string ToString()
        {
            return FriendlyIdentifier;
        }

        public static bool operator ==(ModIdentifier a, ModIdentifier b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(ModIdentifier a, ModIdentifier b)
        {
            return !(a == b);
        }
    }

    /// <summary>
    /// The identity of a loaded mod: its name, version and identifier. Equal when all three are.
    /// </summary>
    public sealed class ModIdentity : IEquatable<ModIdentity>
    {
        public string ModName { get; }

        public string ModVersion { get; }

        public ModIdentifier Identifier { get; }

        public ModIdentity(string modName, string modVersion, ModIdentifier identifier)
        {
            ModName = modName;
            ModVersion = modVersion;
            Identifier = identifier;
        }

        public bool Equals(ModIdentity other)
        {
            return !ReferenceEquals(other, null) && ModName == other.ModName && ModVersion == other.ModVersion && Identifier == other.Identifier;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ModIdentity);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(ModName, ModVersion, Identifier);
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", ModName, ModVersion);
        }

        public static bool operator ==(ModIdentity a, ModIdentity b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(ModIdentity a, ModIdentity b)
        {
            return !(a == b);
        }
    }

    /// <summary>
    /// The game a mod is locked to. A locked mod loads only in a game whose lock asset holds the same key.
    /// </summary>
    [Serializable]
    public sealed class ModLockInfo
    {
        [UnityEngine.SerializeField]
        internal string lockKey;

        public bool IsLockedTo(ModLockInfo other)
        {
            return other != null && !string.IsNullOrEmpty(lockKey) && lockKey == other.lockKey;
        }
    }
}
