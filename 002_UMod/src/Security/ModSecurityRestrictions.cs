using System.Collections.Generic;

namespace UMod.Security
{
    /// <summary>
    /// What mod code may not use: each entry is a namespace (with its sub-namespaces) or a full
    /// type name, such as "System.IO" or "System.Diagnostics.Process".
    /// </summary>
    public sealed class ModSecurityRestrictions
    {
        public List<string> RestrictedNames { get; } = new List<string>();
    }
}
