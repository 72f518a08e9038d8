/*
 * Payload naming an object to highlight and the HighlightColor to use; both have public setters,
 * so receivers can change them.
 */
using JetBrains.Annotations;
using UnityEngine;
using static FireworksMania.Interactions.ObjectHighlightManager;

namespace FireworksMania.Common
{
    internal class MessengerEventStartHighlightObject
    {
        /// <summary>
        /// The White initializer is always replaced, because the only constructor assigns the color
        /// passed in.
        /// </summary>
        public HighlightColor HighlightColor { get; set; } = HighlightColor.White;

        public MessengerEventStartHighlightObject(GameObject objectToHighlight, HighlightColor color)
        {
            ObjectToHighlight = objectToHighlight;
            HighlightColor = color;
        }

        [CanBeNull] public GameObject ObjectToHighlight { get; set; }
    }
}
