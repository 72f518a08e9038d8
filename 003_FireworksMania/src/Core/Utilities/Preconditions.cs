using System;
using UnityEngine;

namespace FireworksMania.Core.Utilities
{
    /// <summary>
    /// Guard clauses for set-up code: a failed check logs the error on its context object and
    /// throws, so the caller stops at the first missing piece.
    /// </summary>
    public static class Preconditions
    {
        public static void CheckNotNull(object reference, UnityEngine.Object context)
        {
            CheckNotNull(reference, "Reference cannot be null", context);
        }

        /// <summary>
        /// A destroyed Unity object counts as null.
        /// </summary>
        public static void CheckNotNull(object reference, string message, UnityEngine.Object context)
        {
            if (IsNull(reference))
            {
                Debug.LogError(message, context);
                throw new ArgumentNullException(nameof(reference), message);
            }
        }

        public static void CheckState(bool expression, string message)
        {
            if (!expression)
            {
                Debug.LogError(message);
                throw new InvalidOperationException(message);
            }
        }

        internal static bool IsNull(object reference)
        {
            return reference == null || (reference is UnityEngine.Object unityObject && unityObject == null);
        }
    }
}
