// Stand-in for Doozy UI Manager's signals (Doozy.Runtime.Signals) and the StreamId class Doozy generates into a project: a stream delivers each sent signal to its connected receivers at once.
using System;
using System.Collections.Generic;

namespace Doozy.Runtime.Signals
{
    // The generated stream ids (category UI) that the game uses.
    public partial class StreamId
    {
        public enum UI
        {
            Custom,
            DefaultScene,
            FireworkMenu,
            HideInventory,
            HideToolsMenu,
            OnHideInventory,
            OnShowInventory,
            ReceiveInputContextGameMenu,
            ReceiveInputContextGamePlay,
            SceneTransitioning,
            ShowInventory,
            ShowToolsMenu,
            ToggleGameMenu
        }
    }

    public class Signal
    {
        public SignalStream stream { get; }
        public string message { get; }

        public Signal(SignalStream stream, string message)
        {
            this.stream = stream;
            this.message = message;
        }

        public static bool Send(StreamId.UI id, string message = "")
        {
            return SignalStream.GetStream(id).SendSignal(message);
        }
    }

    public class SignalStream
    {
        private static readonly Dictionary<(string, string), SignalStream> _streams = new Dictionary<(string, string), SignalStream>();
        private readonly List<SignalReceiver> _receivers = new List<SignalReceiver>();

        public string category { get; }
        public string name { get; }

        private SignalStream(string category, string name)
        {
            this.category = category;
            this.name = name;
        }

        public static SignalStream GetStream(StreamId.UI id)
        {
            return GetStream(nameof(StreamId.UI), id.ToString());
        }

        public static SignalStream GetStream(string category, string name)
        {
            if (!_streams.TryGetValue((category, name), out SignalStream stream))
            {
                stream = new SignalStream(category, name);
                _streams.Add((category, name), stream);
            }

            return stream;
        }

        public SignalStream ConnectReceiver(SignalReceiver receiver)
        {
            receiver.Disconnect();
            _receivers.Add(receiver);
            receiver.stream = this;
            return this;
        }

        public SignalStream DisconnectReceiver(SignalReceiver receiver)
        {
            if (_receivers.Remove(receiver))
            {
                receiver.stream = null;
            }

            return this;
        }

        public bool SendSignal(string message = "")
        {
            var signal = new Signal(this, message);
            foreach (SignalReceiver receiver in _receivers.ToArray())
            {
                receiver.Receive(signal);
            }

            return true;
        }
    }

    public class SignalReceiver
    {
        private Action<Signal> _onSignal;

        public SignalStream stream { get; internal set; }

        public SignalReceiver SetOnSignalCallback(Action<Signal> callback)
        {
            _onSignal = callback;
            return this;
        }

        public SignalReceiver ClearOnSignalCallback()
        {
            _onSignal = null;
            return this;
        }

        public void Disconnect()
        {
            stream?.DisconnectReceiver(this);
        }

        internal void Receive(Signal signal)
        {
            _onSignal?.Invoke(signal);
        }
    }
}
