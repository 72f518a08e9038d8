// Stand-in for Unity's UnityEngine.Localization.LocalizedString: keeps its table and entry; with no string tables here the entry key is the text, smart-formatted with the arguments.
using System;
using UnityEngine.Localization.SmartFormat;

namespace UnityEngine.Localization
{
    [Serializable]
    public class LocalizedString
    {
        public delegate void ChangeHandler(string value);

        [SerializeField]
        private string m_TableReference = "";

        [SerializeField]
        private string m_TableEntryReference = "";

        [NonSerialized]
        private ChangeHandler _stringChanged;

        public LocalizedString() { }

        public LocalizedString(string tableReference, string entryReference)
        {
            m_TableReference = tableReference ?? "";
            m_TableEntryReference = entryReference ?? "";
        }

        public string TableEntryReference
        {
            get => m_TableEntryReference;
            set { m_TableEntryReference = value ?? ""; RefreshString(); }
        }

        // As in the package, a new subscriber is told the current string at once.
        public event ChangeHandler StringChanged
        {
            add
            {
                _stringChanged += value;
                value?.Invoke(GetLocalizedString());
            }
            remove => _stringChanged -= value;
        }

        public bool RefreshString()
        {
            if (_stringChanged == null) return false;
            _stringChanged(GetLocalizedString());
            return true;
        }

        public string GetLocalizedString() => m_TableEntryReference ?? "";

        public string GetLocalizedString(params object[] arguments) => Smart.Format(GetLocalizedString(), arguments);

        public override string ToString() => $"[{m_TableReference}]{m_TableEntryReference}";
    }
}
