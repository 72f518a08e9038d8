// Stand-in for Doozy UI Manager's toggles (Doozy.Runtime.UIManager.Components.UIToggle, UIToggleGroup): keep their on state and raise their events when set; turning a grouped toggle on turns the group's others off.
using System.Collections.Generic;
using System.Linq;
using Doozy.Runtime.UIManager.Events;
using UnityEngine.Events;

namespace Doozy.Runtime.UIManager.Events
{
    public class ToggleValueChangedEvent
    {
        public bool previousValue;
        public bool newValue;
        public bool animateChange;

        public ToggleValueChangedEvent(bool previousValue, bool newValue, bool animateChange)
        {
            this.previousValue = previousValue;
            this.newValue = newValue;
            this.animateChange = animateChange;
        }
    }
}

namespace Doozy.Runtime.UIManager.Components
{
    public class UIToggle : UISelectable
    {
        [UnityEngine.SerializeField] private bool _isOn;
        private UIToggleGroup _toggleGroup;

        public UnityEvent<bool> OnValueChangedCallback = new UnityEvent<bool>();

        public UnityAction<ToggleValueChangedEvent> onToggleValueChangedCallback { get; set; }


        public bool isOn
        {
            get => _isOn;
            set => SetIsOn(value, true, true);
        }

        public void SetIsOn(bool newValue, bool animate = true, bool invokeEvents = true)
        {
            bool previousValue = _isOn;
            if (previousValue == newValue)
            {
                return;
            }

            _isOn = newValue;
            if (newValue && _toggleGroup)
            {
                _toggleGroup.TurnOthersOff(this, animate, invokeEvents);
            }

            if (!invokeEvents)
            {
                return;
            }

            OnValueChangedCallback.Invoke(newValue);
            onToggleValueChangedCallback?.Invoke(new ToggleValueChangedEvent(previousValue, newValue, animate));
            if (newValue && _toggleGroup)
            {
                _toggleGroup.OnToggleTriggeredCallback.Invoke(this);
            }
        }

        public void AddToToggleGroup(UIToggleGroup group)
        {
            RemoveFromToggleGroup();
            _toggleGroup = group;
            group.AddToggle(this);
        }

        public void RemoveFromToggleGroup()
        {
            if (_toggleGroup)
            {
                _toggleGroup.RemoveToggle(this);
            }

            _toggleGroup = null;
        }
    }

    public class UIToggleGroup : UnityEngine.MonoBehaviour
    {
        private readonly List<UIToggle> _toggles = new List<UIToggle>();

        public UnityEvent<UIToggle> OnToggleTriggeredCallback = new UnityEvent<UIToggle>();

        public IReadOnlyList<UIToggle> toggles => _toggles;

        public UIToggle firstToggleOn => _toggles.FirstOrDefault(toggle => toggle && toggle.isOn);

        internal void AddToggle(UIToggle toggle)
        {
            _toggles.Add(toggle);
        }

        internal void RemoveToggle(UIToggle toggle)
        {
            _toggles.Remove(toggle);
        }

        internal void TurnOthersOff(UIToggle toggleOn, bool animate, bool invokeEvents)
        {
            foreach (UIToggle toggle in _toggles.ToArray())
            {
                if (toggle != toggleOn && toggle)
                {
                    toggle.SetIsOn(false, animate, invokeEvents);
                }
            }
        }
    }
}
