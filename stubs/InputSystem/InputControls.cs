// Stand-in for Unity Input System controls (UnityEngine.InputSystem.Controls): buttons and axes whose state a test sets; a change made in one frame is seen from the next frame on.
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Controls
{
    public abstract class InputControl
    {
        protected InputControl(string name)
        {
            this.name = name;
        }

        public string name { get; }

        /// <summary>Magnitude of the control as seen in the given frame, for press points and picking the strongest binding.</summary>
        internal abstract float MagnitudeAt(int frame);

        internal abstract Vector2 Vector2At(int frame);
    }

    /// <summary>
    /// A value with its history of changes; the value seen in frame F is the last one set before F.
    /// Values that reset each frame (deltas) are seen only in the frame after the one they were set in.
    /// </summary>
    internal sealed class ControlState<T>
    {
        private readonly List<(int Frame, T Value)> _changes = new List<(int, T)>();
        private readonly bool _resetsEachFrame;

        public ControlState(bool resetsEachFrame)
        {
            _resetsEachFrame = resetsEachFrame;
            EngineLoop.Resetting += _changes.Clear;
        }

        public void Set(T value)
        {
            _changes.Add((Time.frameCount, value));
            if (_changes.Count > 8)
            {
                _changes.RemoveAt(0);
            }
        }

        public T At(int frame)
        {
            for (var i = _changes.Count - 1; i >= 0; i--)
            {
                if (_changes[i].Frame < frame)
                {
                    return !_resetsEachFrame || _changes[i].Frame == frame - 1 ? _changes[i].Value : default;
                }
            }

            return default;
        }
    }

    public class ButtonControl : InputControl
    {
        private readonly ControlState<bool> _state = new ControlState<bool>(false);

        public ButtonControl(string name) : base(name) { }

        public bool isPressed => _state.At(Time.frameCount);

        public float ReadValue() => isPressed ? 1f : 0f;

        /// <summary>Stand-in only: presses or releases the button, seen from the next frame on.</summary>
        public void SetPressed(bool pressed) => _state.Set(pressed);

        internal override float MagnitudeAt(int frame) => _state.At(frame) ? 1f : 0f;

        internal override Vector2 Vector2At(int frame) => new Vector2(0f, MagnitudeAt(frame));
    }

    public class AxisControl : InputControl
    {
        private readonly Vector2Control _parent;
        private readonly bool _isY;

        internal AxisControl(string name, Vector2Control parent, bool isY) : base(name)
        {
            _parent = parent;
            _isY = isY;
        }

        public float ReadValue() => ValueAt(Time.frameCount);

        internal float ValueAt(int frame) => _isY ? _parent.Vector2At(frame).y : _parent.Vector2At(frame).x;

        internal override float MagnitudeAt(int frame) => Mathf.Abs(ValueAt(frame));

        internal override Vector2 Vector2At(int frame) => new Vector2(0f, ValueAt(frame));
    }

    /// <summary>A stick, a pointer delta or a scroll wheel.</summary>
    public class Vector2Control : InputControl
    {
        private readonly ControlState<Vector2> _state;

        public Vector2Control(string name, bool resetsEachFrame = false) : base(name)
        {
            _state = new ControlState<Vector2>(resetsEachFrame);
            x = new AxisControl("x", this, false);
            y = new AxisControl("y", this, true);
        }

        public AxisControl x { get; }
        public AxisControl y { get; }

        public Vector2 ReadValue() => _state.At(Time.frameCount);

        /// <summary>Stand-in only: sets the value, seen from the next frame on (deltas for that frame only).</summary>
        public void SetValue(Vector2 value) => _state.Set(value);

        internal override float MagnitudeAt(int frame) => _state.At(frame).magnitude;

        internal override Vector2 Vector2At(int frame) => _state.At(frame);
    }
}
