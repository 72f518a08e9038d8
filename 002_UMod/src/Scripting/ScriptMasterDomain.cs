/*
 * Keeps the process-wide registry of script domains, one per mod identity, and answers questions
 * that span all of them. These include whether an assembly belongs to a mod, which ScriptType
 * wraps a Type, and how a serialized type reference becomes a live object. CreateDomain either
 * returns the existing domain for an identity or creates and stores a new one. DestroyDomain kills
 * the domain before removing it from the registry. Lookups compare identities with the == operator
 * while walking the dictionary, and type resolution returns the first domain that knows the type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using UMod.Shared;
using UMod.Shared.Linker;

namespace UMod.Scripting
{
    internal static class ScriptMasterDomain
    {
        static Dictionary<ModIdentity, ScriptDomain> domains = new Dictionary<ModIdentity, ScriptDomain>();

        public static IEnumerable<ScriptDomain> AllDomains
        {
            get { return domains.Values; }
        }


        public static ScriptDomain CreateDomain(ModContext context)
        {
            ModIdentity identity = context.Identity;

            // Returning the existing domain keeps one domain per identity, so calling this twice
            // for the same mod yields the same object.
            if (IsDomainLoaded(identity))
                return FindDomain(identity);

            ScriptDomain result = new ScriptDomain(context);
            domains.Add(identity, result);

            return result;
        }


        public static void DestroyDomain(ModIdentity identity)
        {
            if (IsDomainLoaded(identity))
            {
                ScriptDomain domain = FindDomain(identity);

                // Kill also removes the domain from ScriptDomain's own active list. Unknown
                // identities are ignored.
                domain.Kill();
                domains.Remove(identity);
            }
        }


        public static ScriptDomain FindDomain(ModIdentity identity)
        {
            // Walks every pair and compares with ==, so matching follows ModIdentity's equality
            // operator instead of the dictionary's hashing. The cost is linear in the number of
            // domains.
            foreach (var pair in domains)
                if (pair.Key == identity)
                    return pair.Value;

            return null;
        }

        public static bool IsDomainLoaded(ModIdentity identity)
        {
            foreach (var pair in domains)
                if (pair.Key == identity)
                    return true;

            return false;
        }

        public static bool IsModAssembly(Assembly assembly)
        {
            // Uses the Assemblies snapshot of each domain and matches by Assembly reference
            // identity.
            foreach (var domain in domains.Values)
                foreach (var a in domain.Assemblies)
                    if (a.RawAssembly == assembly)
                        return true;

            return false;
        }


        public static ScriptType ResolveType(Type systemType)
        {
            foreach (var domain in domains.Values)
            {
                ScriptType result = domain.ResolveType(systemType);

                if (result != null)
                    return result;
            }

            return null;
        }


        /// <summary>
        /// Turns a link request into an object. References without a mod identity, or to an
        /// unloaded mod, are rejected with a warning. Unity types are created directly with their
        /// default constructor. Any other type must resolve by name and lie outside a blacklisted
        /// assembly. It is then wrapped in a ScriptType tied to its owning assembly and activated
        /// through that mod's execution context against reference.Target.
        /// </summary>
        static object OnLinkRequest(ModIdentity identity, TypeReference reference)
        {
            if (identity == null)
            {
                Log.Warning(typeof(ScriptMasterDomain), "Mod object '", reference.ScriptName, "' cannot be linked as it is not associated with a mod");
                return null;
            }

            ScriptDomain domain = FindDomain(identity);

            if (domain == null)
            {
                Log.Warning(typeof(ScriptMasterDomain), "Mod object '", reference.ScriptName, "' references a mod that is not loaded");
                return null;
            }

            if (reference.IsUnityType)
                return Activator.CreateInstance(reference.ReferenceType);
            else
            {
                // The Type returned by this name lookup is used only for the existence and
                // blacklist checks; the instance is built from reference.ReferenceType.
                Type resolved = Type.GetType(reference.TypeString);

                if (resolved == null)
                {
                    Log.Error(typeof(ScriptMasterDomain), "Failed to locate linked type (", reference.TypeString, ")");
                    return null;
                }

                if (ScriptDomain.IsAssemblyBlackListed(resolved.Assembly))
                {
                    Log.Error(typeof(ScriptMasterDomain), "Type reference (", reference.ToString(), ") will not be resolved because it resides in a compromised assembly");
                    return null;
                }


                ScriptAssembly tempAssembly = null;

                // Finds the ScriptAssembly of the mod domain that declares ReferenceType, so the
                // new ScriptType is associated with it. tempAssembly remains null when no assembly
                // of this domain declares the type.
                foreach (var asm in domain.Assemblies)
                    foreach (var type in asm.FindAllTypes(true))
                        if (type.RawType == reference.ReferenceType)
                        {
                            tempAssembly = asm;
                            break;
                        }

                ScriptType tempType = new ScriptType(tempAssembly, reference.ReferenceType);
                ScriptProxy resultProxy = null;

                try
                {
                    resultProxy = domain.ExecutionContext.ActivateType(tempType, reference.Target);
                }
                catch (MissingMethodException)
                {
                    Log.Warning(typeof(ScriptMasterDomain), "Failed to create instance of type '", reference.ScriptName, "'because a default constructor is not defined");
                    return null;
                }

                if (resultProxy == null)
                {
                    Log.Warning(typeof(ScriptMasterDomain), "Failed to create instance of type '", reference.ScriptName, "'");
                    return null;
                }

                return resultProxy.Instance;
            }
        }
    }
}
