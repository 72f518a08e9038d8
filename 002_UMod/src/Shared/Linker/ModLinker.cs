using System;
using UnityEngine;

namespace UMod.Shared.Linker
{
    /// <summary>
    /// Relinks the script references inside a mod object after it is loaded. Objects of this
    /// mod format are created with their real types, so there is nothing to relink.
    /// </summary>
    public static class ModLinker
    {
        public static void PreRelinkModObject(GameObject modObject, bool includeChildren)
        {
        }

        public static void RelinkModObject(GameObject modObject, bool isInstance, bool includeChildren)
        {
        }
    }

    /// <inheritdoc cref="ModLinker"/>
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
