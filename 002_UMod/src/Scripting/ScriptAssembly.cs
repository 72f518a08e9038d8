using System;
using System.Linq;
using System.Reflection;
using Trivial.CodeSecurity;
using UMod.Settings;

namespace UMod.Scripting
{
    /// <summary>
    /// A script assembly loaded into a mod's script domain.
    /// </summary>
    public sealed class ScriptAssembly
    {
        private ScriptType[] types = null;

        public ScriptDomain Domain { get; }

        public Assembly RawAssembly { get; }

        /// <summary>
        /// The security check that ran on the assembly, or null when none did.
        /// </summary>
        public CodeSecurityEngine SecurityEngine { get; }

        public CodeSecurityReport SecurityReport { get; }

        internal ScriptAssembly(ScriptDomain domain, Assembly rawAssembly, CodeSecurityEngine securityEngine, CodeSecurityReport securityReport)
        {
            Domain = domain;
            RawAssembly = rawAssembly;
            SecurityEngine = securityEngine;
            SecurityReport = securityReport;
        }

        /// <summary>
        /// The public types of the assembly, and its other types too when includeNonPublic is set
        /// and the settings allow non-public script types.
        /// </summary>
        public ScriptType[] FindAllTypes(bool includeNonPublic)
        {
            if (types == null)
            {
                Type[] rawTypes;
                try
                {
                    rawTypes = RawAssembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    rawTypes = e.Types.Where(type => type != null).ToArray();
                }
                types = rawTypes.Select(type => new ScriptType(this, type)).ToArray();
            }

            bool nonPublic = includeNonPublic && ModScriptableAsset<UModSettings>.Active.DiscoverNonPublicScriptTypes;
            return types.Where(type => nonPublic || type.RawType.IsVisible).ToArray();
        }

        /// <summary>
        /// The types of the assembly that derive from or implement T.
        /// </summary>
        public ScriptType[] FindAllSubTypesOf<T>(bool includeNonPublic)
        {
            return FindAllTypes(includeNonPublic).Where(type => type.IsSubTypeOf<T>()).ToArray();
        }
    }
}
