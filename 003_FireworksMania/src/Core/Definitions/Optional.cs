using System;
using UnityEngine;

namespace FireworksMania.Core.Definitions
{
    /// <summary>
    /// A serializable value that may be left unset, for settings that only override a default
    /// when given.
    /// </summary>
    [Serializable]
    public struct Optional<T>
    {
        [SerializeField] private bool _hasValue;
        [SerializeField] private T _value;

        public Optional(T value)
        {
            _hasValue = true;
            _value = value;
        }

        public bool HasValue => _hasValue;

        public T Value
        {
            get
            {
                if (!_hasValue)
                {
                    throw new InvalidOperationException("Optional has no value");
                }

                return _value;
            }
        }
    }
}
