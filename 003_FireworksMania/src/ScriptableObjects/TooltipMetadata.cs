/*
 * Tooltip asset holding icon-labelled buttons and a localized description. Show and Hide broadcast
 * the asset through static actions so that any subscribed listener can display or remove it.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;

namespace FireworksMania.ScriptableObjects
{
    [CreateAssetMenu(fileName = "New Tooltip Metadata", menuName = "Fireworks Mania/Tooltip metadata")]
    public class TooltipMetadata : ScriptableObject
    {
        [Serializable]
        public struct TooltipIconMetadata
        {
            public Sprite Icon;
            public string Name;
        }

        /// <summary>
        /// Static, so one set of listeners serves every tooltip asset; they stay subscribed until
        /// removed, and the action is null when none are registered.
        /// </summary>
        public static Action<TooltipMetadata> OnTooltipShown;

        public static Action<TooltipMetadata> OnTooltipHidden;

        public TooltipIconMetadata[] Buttons;

        public LocalizedString LocalizedDescription;

        public void Show()
        {
            OnTooltipShown?.Invoke(this);
        }

        public void Hide()
        {
            OnTooltipHidden?.Invoke(this);
        }
    }
}
