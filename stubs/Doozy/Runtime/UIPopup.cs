// Stand-in for Doozy UI Manager's popup (Doozy.Runtime.UIManager.Containers.UIPopup): Get makes a live popup that keeps its texts and buttons; a clicked button runs its event and closes the popup; queued popups show one at a time.
using System.Collections.Generic;
using Doozy.Runtime.UIManager.Components;
using UnityEngine;
using UnityEngine.Events;

namespace Doozy.Runtime.UIManager.Containers
{
    public class UIPopup : UIContainer
    {
        private static readonly List<UIPopup> _queue = new List<UIPopup>();

        private bool _shown;

        public List<string> texts = new List<string>();
        public List<UIButton> buttons = new List<UIButton>();

        public static UIPopup Get(string popupName)
        {
            var popupObject = new GameObject(string.IsNullOrEmpty(popupName) ? "Popup" : popupName);
            // Popups show on the start-up popup canvas, which outlives scene loads.
            DontDestroyOnLoad(popupObject);
            var popup = popupObject.AddComponent<UIPopup>();
            popup.InstantHide();
            return popup;
        }

        public UIPopup SetTexts(params string[] values)
        {
            texts = new List<string>(values);
            return this;
        }

        // Each call hands its events to the next buttons in order.
        public UIPopup SetEvents(params UnityAction[] events)
        {
            foreach (UnityAction action in events)
            {
                var buttonObject = new GameObject($"Button {buttons.Count}");
                buttonObject.transform.SetParent(transform);
                var button = buttonObject.AddComponent<UIButton>();
                if (action != null)
                {
                    button.onClickEvent.AddListener(action);
                }

                button.onClickEvent.AddListener(() => Hide());
                buttons.Add(button);
            }

            return this;
        }

        public void ShowFromQueue()
        {
            _queue.RemoveAll(popup => !popup);
            _queue.Add(this);
            if (_queue[0] == this)
            {
                Show();
            }
        }

        public override void Show(bool instant = false)
        {
            base.Show(instant);
            _shown = true;
        }

        // A shown popup is closed for good by hiding it.
        public override void Hide(bool instant = false)
        {
            base.Hide(instant);
            if (!_shown)
            {
                return;
            }

            _shown = false;
            Destroy(gameObject);
            bool wasFirst = _queue.Count > 0 && _queue[0] == this;
            _queue.Remove(this);
            if (wasFirst && _queue.Count > 0)
            {
                _queue[0].Show();
            }
        }
    }
}
