/*
 * Passes pointer enter and exit on a tool menu button to any subscribed callbacks. It passes
 * itself, so a listener can read the tool name and description set in the inspector.
 */
using System;
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using FireworksMania.Input;
using UnityEngine;
using UnityEngine.EventSystems;

namespace FireworksMania.UI.ToolsMenu
{
    public class ToolMenuButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private string _toolName = "Unnamed tool";
        [SerializeField]
        private string _toolDescription = "Unwritten description";

        /// <summary>
        /// These are public delegate fields, so subscribers should use += because a plain =
        /// replaces earlier handlers. Neither handler reads the event data, so callers may pass
        /// null.
        /// </summary>
        public Action<ToolMenuButton> OnPointerEntered;
        public Action<ToolMenuButton> OnPointerExited;

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnPointerEntered?.Invoke(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnPointerExited?.Invoke(this);
        }

        public string ToolName
        {
            get => _toolName;
            set => _toolName = value;
        }

        public string ToolDescription
        {
            get => _toolDescription;
            set => _toolDescription = value;
        }
    }
}
