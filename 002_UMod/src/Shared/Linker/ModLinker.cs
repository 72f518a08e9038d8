using System;
using System.Linq;
using UMod.Scripting;
using UnityEngine;

namespace UMod.Shared.Linker
{
    /// <summary>
    /// Links the scripts of a mod object that the engine could not: a component whose type is one of the mod's own script
    /// assembly is loaded as a <see cref="MissingScript"/>, and is given that type, found through the script domain of the
    /// loaded mod owning the object. Nothing needs doing before relinking.
    /// </summary>
    public static class ModLinker
    {
        public static void PreRelinkModObject(GameObject modObject, bool includeChildren)
        {
        }

        public static void RelinkModObject(GameObject modObject, bool isInstance, bool includeChildren)
        {
            MissingScript[] scripts = includeChildren ? modObject.GetComponentsInChildren<MissingScript>(true) : modObject.GetComponents<MissingScript>();
            if (scripts.Length == 0)
                return;

            ScriptDomain domain = ModHost.AllLoadedModHosts.FirstOrDefault(host => host.IsModActivated && host.Assets.FindAll().Any(asset => asset.IsLoaded && asset.AssetObject == modObject))?.ScriptDomain;
            foreach (MissingScript script in scripts)
            {
                ScriptType type = domain?.Assemblies.SelectMany(assembly => assembly.FindAllTypes(true)).FirstOrDefault(candidate => candidate.FullName == script.TypeName);
                if (type == null)
                {
                    Log.Warning(typeof(ModLinker), "Mod object '", modObject.name, "' uses script '", script.TypeName, "' that no script assembly of its mod holds");
                    continue;
                }
                script.Link((Component)type.CreateInstance(script.gameObject, null).Instance);
            }
        }
    }

    /// <summary>
    /// The linker's second pass; the scripts of this mod format are all linked by <see cref="ModLinker"/>, so nothing is left for it.
    /// </summary>
    public static class ModLinkerV2
    {
        public static void PreRelinkModObject(GameObject modObject, bool includeChildren)
        {
        }

        public static void RelinkModObject(GameObject modObject, bool isInstance, bool includeChildren)
        {
        }
    }

    /// <summary>
    /// A script reference stored in a mod object, to be linked to a type of a loaded mod.
    /// </summary>
    public sealed class TypeReference
    {
        public string ScriptName { get; set; }

        public string TypeString { get; set; }

        public bool IsUnityType { get; set; }

        public Type ReferenceType { get; set; }

        public GameObject Target { get; set; }

        public override string ToString()
        {
            return string.Format("{0} ({1})", ScriptName, TypeString);
        }
    }
}
