/*
 * Checks a compiled assembly image through System.Reflection.Metadata without loading it into the
 * runtime. SecurityCheckAssembly walks every type reference, builds its full name and matches it
 * against each restricted name, either exactly or as a dotted prefix. It records the matches, then
 * walks member references and lists each one whose parent is a recorded type. The entries go into
 * a CodeSecurityReport, which passes only when no Reference entry exists, so Occurrence entries
 * never fail a check on their own. Each reader opens its own MemoryStream over the same stored
 * image, so the image array is the only state the calls share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Security.Cryptography;
using UMod.Security;

namespace Trivial.CodeSecurity
{
    /// <summary>
    /// Checks a script assembly, without loading it, for references to types the security
    /// restrictions forbid.
    /// </summary>
    public sealed class CodeSecurityEngine
    {
        private readonly byte[] image;

        public CodeSecurityEngine(string assemblyPath) : this(File.ReadAllBytes(assemblyPath))
        {
        }

        public CodeSecurityEngine(byte[] assemblyImage)
        {
            // The array is stored as given, not copied, so the hash and every later check read
            // whatever it holds at the time of the call.
            image = assemblyImage ?? throw new ArgumentNullException(nameof(assemblyImage));
        }

        /// <summary>
        /// The name of the checked assembly, or null when the image is not an assembly.
        /// </summary>
        public string CheckAssemblyName
        {
            get
            {
                // Any exception while reading the headers or the assembly definition, such as for
                // bytes that are not a PE file, gives null instead of being passed on.
                try
                {
                    using (PEReader pe = new PEReader(new MemoryStream(image)))
                    {
                        MetadataReader metadata = pe.GetMetadataReader();
                        return metadata.GetString(metadata.GetAssemblyDefinition().Name);
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The SHA-256 hash of the assembly image. Code whose hash was recorded when it was checked
        /// need not be checked again.
        /// </summary>
        public byte[] GenerateSecurityHash()
        {
            // The whole image is hashed, so changing any byte of it gives a different hash.
            return SHA256.HashData(image);
        }

        /// <summary>
        /// Lists every referenced type that a restriction forbids, and each use of its members.
        /// Returns true when there is none.
        /// </summary>
        public bool SecurityCheckAssembly(ModSecurityRestrictions restrictions, out CodeSecurityReport report)
        {
            List<CodeSecurityReportEntry> entries = new List<CodeSecurityReportEntry>();

            using (PEReader pe = new PEReader(new MemoryStream(image)))
            {
                MetadataReader metadata = pe.GetMetadataReader();
                // Filled in this loop and read in the next one, so the member pass must come
                // second.
                HashSet<TypeReferenceHandle> illegal = new HashSet<TypeReferenceHandle>();

                foreach (TypeReferenceHandle handle in metadata.TypeReferences)
                {
                    TypeReference type = metadata.GetTypeReference(handle);
                    string fullName = FullName(metadata, type);

                    // Appending the dot makes "System.IO" match "System.IO" and "System.IO.File"
                    // but not "System.IOX"; the ordinal comparison makes the match case-sensitive.
                    if (restrictions.RestrictedNames.Any(name => fullName == name || fullName.StartsWith(name + ".", StringComparison.Ordinal)))
                    {
                        illegal.Add(handle);
                        entries.Add(new CodeSecurityReportEntry(CodeSecurityReportEntry.ReportEntryType.Reference, "Illegal reference to '" + fullName + "'"));
                    }
                }

                foreach (MemberReferenceHandle handle in metadata.MemberReferences)
                {
                    MemberReference member = metadata.GetMemberReference(handle);

                    // Only members whose parent is a type reference are tested, since only those
                    // handles can be in the set.
                    if (member.Parent.Kind == HandleKind.TypeReference && illegal.Contains((TypeReferenceHandle)member.Parent))
                    {
                        string owner = FullName(metadata, metadata.GetTypeReference((TypeReferenceHandle)member.Parent));
                        entries.Add(new CodeSecurityReportEntry(CodeSecurityReportEntry.ReportEntryType.Occurrence, "Use of '" + owner + "." + metadata.GetString(member.Name) + "'"));
                    }
                }
            }

            // CheckAssemblyName opens a second reader over the image just to read the name.
            report = new CodeSecurityReport(CheckAssemblyName, entries);
            return report.IsSecurityVerified;
        }

        private static string FullName(MetadataReader metadata, TypeReference type)
        {
            string name = metadata.GetString(type.Name);

            // A nested type's scope is its enclosing type reference, so the name is built outward
            // by recursion: Nested inside Outer in namespace "A" gives "A.Outer.Nested".
            if (type.ResolutionScope.Kind == HandleKind.TypeReference)
                return FullName(metadata, metadata.GetTypeReference((TypeReferenceHandle)type.ResolutionScope)) + "." + name;

            string space = metadata.GetString(type.Namespace);
            // A type in the global namespace has an empty namespace string, so the bare name is
            // returned with no leading dot.
            return space.Length > 0 ? space + "." + name : name;
        }
    }

    /// <summary>
    /// The outcome of a security check.
    /// </summary>
    public sealed class CodeSecurityReport
    {
        private readonly string assemblyName;
        private readonly List<CodeSecurityReportEntry> entries;

        internal CodeSecurityReport(string assemblyName, List<CodeSecurityReportEntry> entries)
        {
            this.assemblyName = assemblyName;
            this.entries = entries;
        }

        public bool IsSecurityVerified
        {
            // Only Reference entries decide the result; an empty entry list counts as verified.
            get { return !entries.Any(entry => entry.EntryType == CodeSecurityReportEntry.ReportEntryType.Reference); }
        }

        /// <summary>
        /// The illegal references, and each use of them too when includeOccurrences is set.
        /// </summary>
        public IEnumerable<CodeSecurityReportEntry> GetAllEntries(bool includeOccurrences)
        {
            return entries.Where(entry => includeOccurrences || entry.EntryType == CodeSecurityReportEntry.ReportEntryType.Reference);
        }

        public string GetSummaryText()
        {
            // Occurrence entries are left out, so the number is the count of distinct illegal type
            // references found.
            int illegal = entries.Count(entry => entry.EntryType == CodeSecurityReportEntry.ReportEntryType.Reference);
            return IsSecurityVerified
                ? string.Format("Assembly '{0}' passed the security check", assemblyName)
                : string.Format("Assembly '{0}' failed the security check with {1} illegal reference(s)", assemblyName, illegal);
        }
    }

    public sealed class CodeSecurityReportEntry
    {
        public enum ReportEntryType
        {
            Reference,
            Occurrence
        }

        public ReportEntryType EntryType { get; }

        public string Message { get; }

        internal CodeSecurityReportEntry(ReportEntryType entryType, string message)
        {
            EntryType = entryType;
            Message = message;
        }
    }
}
