// Stand-in for TextMesh Pro's TMP_Dropdown: keeps its options and selected index; setting a new index raises onValueChanged, as the package does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData() { }

            public OptionData(string text) => this.text = text;

            public string text { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        private List<OptionData> _options = new List<OptionData>();
        private int _value;

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public List<OptionData> options
        {
            get => _options;
            set => _options = value ?? new List<OptionData>();
        }

        // An unchanged index, or one set while there are no options, is ignored; otherwise it is clamped to the options and raises onValueChanged.
        public int value
        {
            get => _value;
            set
            {
                if (value == _value || _options.Count == 0) return;
                _value = Mathf.Clamp(value, 0, _options.Count - 1);
                onValueChanged.Invoke(_value);
            }
        }

        public void AddOptions(List<OptionData> options) => _options.AddRange(options);

        public void AddOptions(List<string> options) => _options.AddRange(options.Select(o => new OptionData(o)));

        public void ClearOptions()
        {
            _options.Clear();
            _value = 0;
        }
    }
}
