/*
 * Payload naming an object to stop highlighting; the constructor defaults it to null, allowing an
 * event with no target.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace FireworksMania.Common
{
    internal class MessengerEventStopHighlightObject
    {
        public MessengerEventStopHighlightObject(GameObject objectToStopHighlight = null)
        {
            ObjectToStopHighlight = objectToStopHighlight;
        }

        [CanBeNull] public GameObject ObjectToStopHighlight { get; set; }
    }
}
