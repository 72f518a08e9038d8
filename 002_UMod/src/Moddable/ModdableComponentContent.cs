/*
 * Wraps a Unity object with an optional array index, where -1 means the object is not taken from
 * an indexed asset array, plus free user data. Both constructors reject null content, so a value
 * whose Content is null comes only from the default value, which the static invalid field holds.
 */
using System;
using UnityEngine;

namespace UMod.Moddable
{
    public struct ModdableComponentContent
    {
        /// <summary>
        /// Has a null Content, so IsValid is false; AppliedModdableContent assigns it to clear the
        /// applied content on revert.
        /// </summary>
        public static readonly ModdableComponentContent invalid = default;

        private UnityEngine.Object content;
        private int contentIndex;
        private object userData;

        public UnityEngine.Object Content { get { return content; } }
        public int ContentIndex { get { return contentIndex; } }
        public bool ContentHasIndex { get { return contentIndex != -1; } }
        public object UserData
        {
            get { return userData; }
            set { userData = value; }
        }
        public bool IsValid
        {
            // UnityEngine.Object overloads ==, so a destroyed object also counts as null here.
            get { return content != null; }
        }
        /// <summary>
        /// Returns null when the content is not a T, instead of throwing.
        /// </summary>
        public T GetContentAs<T>() where T : UnityEngine.Object { return content as T; }

        public ModdableComponentContent(UnityEngine.Object content)
        {
            if (content == null)
                throw new ArgumentNullException("content");

            this.content = content;
            contentIndex = -1;
            userData = null;
        }
        /// <summary>
        /// The index is stored as given; passing -1 gives the same value as the single-argument
        /// constructor.
        /// </summary>
        public ModdableComponentContent(UnityEngine.Object content, int contentIndex)
        {
            if (content == null)
                throw new ArgumentNullException("content");

            this.content = content;
            this.contentIndex = contentIndex;
            userData = null;
        }
    }
}
