using FireworksMania.ScriptableObjects;
using UnityEngine;

namespace FireworksMania.Common
{
    /// <summary>
    /// Used to inform the tooltip mouse hover system that something has changed in external gameplay that would change the tooltip text or shown state
    /// </summary>
    internal class MessengerEventTooltipDynamic
    {
        /// <summary>
        /// CustomText is empty when omitted, not null, unless a caller passes null explicitly. All
        /// four values are fixed at construction.
        /// </summary>
        public MessengerEventTooltipDynamic(TooltipMetadata tooltip, GameObject gameObject, bool enabled, string customText = "")
        {
            Tooltip = tooltip;
            GameObject = gameObject;
            Enabled = enabled;
            CustomText = customText;
        }

        public TooltipMetadata Tooltip { get; }
        public GameObject GameObject { get; }
        public bool Enabled { get; }
        public string CustomText { get; }
    }
}
