// Stand-in for Netcode's NetworkVariable<T> and NetworkList<T>: in-process they keep their values and raise their change events.
using System.Collections;
using System.Collections.Generic;

namespace Unity.Netcode
{
    public enum NetworkVariableReadPermission
    {
        Everyone,
        Owner
    }

    public enum NetworkVariableWritePermission
    {
        Server,
        Owner
    }

    public abstract class NetworkVariableBase
    {
        public readonly NetworkVariableReadPermission ReadPerm;
        public readonly NetworkVariableWritePermission WritePerm;

        private NetworkBehaviour _networkBehaviour;

        protected NetworkVariableBase(NetworkVariableReadPermission readPerm, NetworkVariableWritePermission writePerm)
        {
            ReadPerm = readPerm;
            WritePerm = writePerm;
        }

        public virtual void Initialize(NetworkBehaviour networkBehaviour)
        {
            _networkBehaviour = networkBehaviour;
        }
    }

    public class NetworkVariable<T> : NetworkVariableBase
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        public OnValueChangedDelegate OnValueChanged;

        private T _value;

        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server) : base(readPerm, writePerm)
        {
            _value = value;
        }

        public virtual T Value
        {
            get => _value;
            // Unlike Netcode, whose setter throws InvalidOperationException when a client without
            // write permission sets the value and marks the variable dirty for sending, this stub
            // checks no permission and only skips equal values before raising OnValueChanged
            // locally.
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                {
                    return;
                }

                var previousValue = _value;
                _value = value;
                OnValueChanged?.Invoke(previousValue, value);
            }
        }
    }

    public struct NetworkListEvent<T>
    {
        public enum EventType : byte
        {
            Add,
            Remove,
            Value,
            Clear
        }

        public EventType Type;
        public T Value;
    }

    public class NetworkList<T> : NetworkVariableBase, IEnumerable<T>
    {
        public delegate void OnListChangedDelegate(NetworkListEvent<T> changeEvent);

        public event OnListChangedDelegate OnListChanged;

        private readonly List<T> _list = new List<T>();

        public NetworkList(IEnumerable<T> values = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server) : base(readPerm, writePerm)
        {
            if (values != null)
            {
                _list.AddRange(values);
            }
        }

        public int Count => _list.Count;

        public bool Contains(T item) => _list.Contains(item);

        public void Add(T item)
        {
            _list.Add(item);
            // Netcode's list event also carries the Index of the change; this stub's event has
            // only Type and Value.
            OnListChanged?.Invoke(new NetworkListEvent<T> { Type = NetworkListEvent<T>.EventType.Add, Value = item });
        }

        public bool Remove(T item)
        {
            if (!_list.Remove(item))
            {
                return false;
            }

            OnListChanged?.Invoke(new NetworkListEvent<T> { Type = NetworkListEvent<T>.EventType.Remove, Value = item });
            return true;
        }

        public IEnumerator<T> GetEnumerator() => _list.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _list.GetEnumerator();
    }
}
