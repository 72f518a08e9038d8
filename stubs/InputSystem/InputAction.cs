// Stand-in for Unity Input System actions (UnityEngine.InputSystem.InputAction/InputActionMap): named actions bound to device controls by path, with 2D-vector composites, per-frame press/release state and binding overrides loaded from JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public class InputAction
    {
        private const float PressPoint = 0.5f;

        private readonly List<Binding> _bindings = new List<Binding>();
        private int _enabledFrame = -1;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name;
            // The type is only stored. In this stub, Value, Button and PassThrough actions are
            // read alike, whereas Unity skips conflict resolution for PassThrough actions.
            this.type = type;
            if (binding != null)
            {
                AddBinding(binding);
            }
        }

        public string name { get; }
        public InputActionType type { get; }
        public bool enabled { get; private set; }
        public InputActionMap actionMap { get; internal set; }

        public InputAction AddBinding(string path)
        {
            _bindings.Add(new Binding(path, null));
            return this;
        }

        public CompositeSyntax AddCompositeBinding(string composite)
        {
            // Only the 2D vector composite is built in this stub; any other composite name throws
            // NotSupportedException, whereas Unity also offers others, such as 1D axis and
            // modifier composites.
            if (!string.Equals(composite, "2DVector", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException($"Composite '{composite}' is not supported");
            }

            _bindings.Add(new Binding(composite, null) { IsComposite = true });
            return new CompositeSyntax(this);
        }

        public void Enable()
        {
            if (!enabled)
            {
                enabled = true;
                _enabledFrame = Time.frameCount;
            }
        }

        public void Disable()
        {
            enabled = false;
        }

        public bool IsPressed() => enabled && IsPressedAt(Time.frameCount);

        // An action enabled during this frame has seen no press or release yet.
        public bool WasPressedThisFrame() => enabled && _enabledFrame < Time.frameCount && IsPressedAt(Time.frameCount) && !IsPressedAt(Time.frameCount - 1);

        public bool WasReleasedThisFrame() => enabled && _enabledFrame < Time.frameCount && !IsPressedAt(Time.frameCount) && IsPressedAt(Time.frameCount - 1);

        /// <summary>The value of the most actuated binding; float or Vector2.</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            var value = enabled ? StrongestValueAt(Time.frameCount) : Vector2.zero;
            if (typeof(TValue) == typeof(Vector2))
            {
                return (TValue)(object)value;
            }

            // A float read takes x, or y when x is zero, even from a vector binding, where Unity
            // throws on the type mismatch. Types other than float and Vector2 are refused.
            if (typeof(TValue) == typeof(float))
            {
                return (TValue)(object)(value.x != 0f ? value.x : value.y);
            }

            throw new NotSupportedException($"ReadValue<{typeof(TValue).Name}> is not supported");
        }

        public void RemoveAllBindingOverrides()
        {
            foreach (var binding in _bindings)
            {
                binding.OverridePath = null;
            }
        }

        internal void ApplyBindingOverride(int bindingIndex, string path)
        {
            // An index outside the bindings is skipped without error, where Unity's
            // ApplyBindingOverride throws ArgumentOutOfRangeException.
            if (bindingIndex >= 0 && bindingIndex < _bindings.Count)
            {
                _bindings[bindingIndex].OverridePath = path;
            }
        }

        private bool IsPressedAt(int frame) => StrongestValueAt(frame).magnitude >= PressPoint;

        private Vector2 StrongestValueAt(int frame)
        {
            var strongest = Vector2.zero;
            for (var i = 0; i < _bindings.Count; i++)
            {
                Vector2 value;
                if (_bindings[i].IsComposite)
                {
                    value = CompositeValueAt(i, frame);
                }
                else if (_bindings[i].PartName != null)
                {
                    continue;
                }
                else
                {
                    var control = InputDevice.FindControl(_bindings[i].EffectivePath);
                    value = control == null ? Vector2.zero : control is ButtonControl ? new Vector2(control.MagnitudeAt(frame), 0f) : control is AxisControl axis ? new Vector2(axis.ValueAt(frame), 0f) : control.Vector2At(frame);
                }

                if (value.sqrMagnitude > strongest.sqrMagnitude)
                {
                    strongest = value;
                }
            }

            return strongest;
        }

        // A 2D vector from its Up/Down/Left/Right part buttons, at most of length 1.
        private Vector2 CompositeValueAt(int compositeIndex, int frame)
        {
            var value = Vector2.zero;
            for (var i = compositeIndex + 1; i < _bindings.Count && _bindings[i].PartName != null; i++)
            {
                var control = InputDevice.FindControl(_bindings[i].EffectivePath);
                var amount = control == null ? 0f : control.MagnitudeAt(frame);
                switch (_bindings[i].PartName.ToLowerInvariant())
                {
                    case "up": value.y += amount; break;
                    case "down": value.y -= amount; break;
                    case "left": value.x -= amount; break;
                    case "right": value.x += amount; break;
                }
            }

            return value.sqrMagnitude > 1f ? value.normalized : value;
        }

        public struct CompositeSyntax
        {
            private readonly InputAction _action;

            internal CompositeSyntax(InputAction action)
            {
                _action = action;
            }

            public CompositeSyntax With(string name, string binding)
            {
                _action._bindings.Add(new Binding(binding, name));
                return this;
            }
        }

        private class Binding
        {
            public Binding(string path, string partName)
            {
                Path = path;
                PartName = partName;
            }

            public string Path { get; }
            public string PartName { get; }
            public bool IsComposite { get; set; }
            public string OverridePath { get; set; }
            public string EffectivePath => OverridePath ?? Path;
        }
    }

    public class InputActionMap
    {
        private readonly List<InputAction> _actions = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public string name { get; }

        public IReadOnlyList<InputAction> actions => _actions;

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null)
        {
            var action = new InputAction(name, type, binding) { actionMap = this };
            _actions.Add(action);
            return action;
        }

        public InputAction FindAction(string nameOrId) => _actions.FirstOrDefault(x => string.Equals(x.name, nameOrId, StringComparison.OrdinalIgnoreCase));

        public void Enable() => _actions.ForEach(x => x.Enable());

        public void Disable() => _actions.ForEach(x => x.Disable());

        public void RemoveAllBindingOverrides() => _actions.ForEach(x => x.RemoveAllBindingOverrides());

        /// <summary>
        /// Applies overrides saved as {"bindings":[{"action":"Map/Action","index":0,"path":"&lt;Keyboard&gt;/x"}]};
        /// an entry naming an unknown action is skipped.
        /// </summary>
        public void LoadBindingOverridesFromJson(string json, bool removeExisting = true)
        {
            if (removeExisting)
            {
                RemoveAllBindingOverrides();
            }

            foreach (var entry in JObject.Parse(json)["bindings"] ?? new JArray())
            {
                // The map part before the slash is dropped, and a binding is picked by action name
                // and index. Unity's saved overrides identify each binding by its id instead.
                var actionName = ((string)entry["action"] ?? string.Empty).Split('/').Last();
                FindAction(actionName)?.ApplyBindingOverride((int?)entry["index"] ?? 0, (string)entry["path"]);
            }
        }
    }
}
