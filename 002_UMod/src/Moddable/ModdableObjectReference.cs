using System;
using System.Collections.Generic;
using UnityEngine;

namespace UMod.Moddable
{
    /// <summary>
    /// Stores a unique reference name that moddable content components can use to refer to a moddable object's name when creating the moddable asset naming scheme. You can modify the reference name on an 
    /// object's <see cref="ModdableContentNamingSchemeOverride"/> component but only one naming scheme component can exist on any one object.
    /// </summary>
    [Serializable]
    public sealed class ModdableObjectReference : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Is the reference valid.
        /// </summary>
        /// <remarks>
        /// A reference can be invalid if loading an object using deserialisation goes wrong somehow. In this case, 
        /// a this property is false, then the object reference will need to be recreated for the moddable content attached to it 
        /// using <see cref="CreateNew"/> before the mod content naming scheme can be correctly constructed.
        /// </remarks>
        public bool IsValid
        {
            get
            {
                return referenceID != -1;
            }
        }

        [SerializeField]
        long referenceID = -1;

        public override bool Equals(object obj)
        {
            ModdableObjectReference oref = obj as ModdableObjectReference;
            if (oref != null)
            {
                return referenceID == ((ModdableObjectReference)obj).referenceID;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return referenceID.GetHashCode();
        }

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            lock (usedReferenceIDs)
                usedReferenceIDs.Add(referenceID);
        }

        private static System.Random rand = new System.Random();
        private static List<long> usedReferenceIDs = new List<long>();

        /// <summary>
        /// Create a brand new moddable object reference
        /// </summary>
        public static ModdableObjectReference CreateNew()
        {
            long referenceID = -1;
            byte[] buffer = new byte[sizeof(long)];
            lock (usedReferenceIDs)
            {
                while (referenceID == -1 || usedReferenceIDs.Contains(referenceID))
                {
                    rand.NextBytes(buffer);
                    referenceID = BitConverter.ToInt64(buffer, 0);
                }
                usedReferenceIDs.Add(referenceID);
            }
            // special case since we need a uniqie indentifier
            return new ModdableObjectReference() { referenceID = referenceID };
        }

        public static implicit operator long(ModdableObjectReference reference)
        {
            return reference.referenceID;
        }
    }
}
