/*
 * Builds one ModReference per dependency host, in the order given, and answers lookups over them
 * by mod name; the first dependency serves as the primary reference.
 */
namespace UMod.Bridge
{
    using UMod.Shared;

    /// <inheritdoc cref="IModReferences"/>
    internal sealed class ModReferences : IModReferences
    {
        /// <inheritdoc cref="IModReferences.HasReferences"/>
        public bool HasReferences => references.Length > 0;

        /// <inheritdoc cref="IModReferences.ReferenceCount"/>
        public int ReferenceCount => references.Length;

        private ModReference[] references = new ModReference[0];

        public ModReferences(ModHost[] dependencies)
        {
            references = new ModReference[dependencies.Length];
            for (int i = 0; i < references.Length; i++)
            {
                // The as cast gives null name info when the host's current NameInfo is not a
                // ModNameInfo.
                ModNameInfo modNameInfo = (dependencies[i].CurrentMod.NameInfo as ModNameInfo);
                ModContext modContext = dependencies[i].Context;
                references[i] = new ModReference(modNameInfo, modContext);
            }
        }

        /// <inheritdoc cref="IModReferences.Exists(string)"/>
        public bool Exists(string referenceName)
        {
            return Find(referenceName) != null;
        }

        /// <inheritdoc cref="IModReferences.FindAllNames"/>
        public IModNameInfo[] FindAllNames()
        {
            IModNameInfo[] nameInfos = new IModNameInfo[references.Length];
            for (int i = 0; i < nameInfos.Length; i++)
                nameInfos[i] = references[i].NameInfo;
            return nameInfos;
        }

        /// <inheritdoc cref="IModReferences.FindAll"/>
        public IModReference[] FindAll()
        {
            // Returns the internal array itself, not a copy, so changes made to its elements show
            // up in later lookups.
            return references;
        }

        /// <inheritdoc cref="IModReferences.Find(string)"/>
        public IModReference Find(string referenceName)
        {
            foreach (ModReference reference in references)
            {
                // Names match without regard to case, so "MyMod" finds "mymod"; if two names are
                // the same, the earliest dependency wins.
                if (string.Compare(reference.NameInfo.ModName, referenceName, true) == 0)
                {
                    return reference;
                }
            }
            return null;
        }

        /// <inheritdoc cref="IModReferences.FindPrimary"/>
        public IModReference FindPrimary()
        {
            // The primary reference is the first dependency passed to the constructor; with no
            // dependencies, null is returned.
            if (references.Length > 0)
                return references[0];
            else
                return null;
        }
    }
}
