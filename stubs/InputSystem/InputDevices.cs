// Stand-in for Unity Input System devices (UnityEngine.InputSystem): one keyboard, mouse and gamepad whose controls a test sets; controls are found by binding paths such as "<Keyboard>/space" or "<Mouse>/scroll/y".
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Only a subset of Unity's keys.
    /// </summary>
    public enum Key
    {
        None,
        Space, Enter, Tab, Backquote, Escape, Backspace,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftArrow, RightArrow, UpArrow, DownArrow, PageDown, PageUp,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public abstract class InputDevice
    {
        private readonly Dictionary<string, InputControl> _controls = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        protected InputDevice(string layout)
        {
            this.layout = layout;
            name = layout;
        }

        public string layout { get; }
        public string name { get; }

        protected T Add<T>(T control) where T : InputControl
        {
            _controls[control.name] = control;
            if (control is Vector2Control vector2Control)
            {
                _controls[control.name + "/x"] = vector2Control.x;
                _controls[control.name + "/y"] = vector2Control.y;
            }
            return control;
        }

        /// <summary>Finds a control of a binding path like "&lt;Keyboard&gt;/space"; null when the path names another device or no control.</summary>
        internal static InputControl FindControl(string path)
        {
            if (string.IsNullOrEmpty(path) || path[0] != '<')
            {
                return null;
            }

            var end = path.IndexOf(">/", StringComparison.Ordinal);
            if (end < 0)
            {
                return null;
            }

            // Only these three layout names, matched exactly, find a device, and the rest of the
            // path must equal a registered control name. Unity also matches derived layouts,
            // wildcards and usages, and it finds stick parts such as "leftStick/up", which give
            // null here.
            InputDevice device = path.Substring(1, end - 1) switch
            {
                "Keyboard" => Keyboard.current,
                "Mouse" => Mouse.current,
                "Gamepad" => Gamepad.current,
                _ => null
            };

            return device != null && device._controls.TryGetValue(path.Substring(end + 2), out var control) ? control : null;
        }
    }

    public class Keyboard : InputDevice
    {
        private readonly Dictionary<Key, ButtonControl> _keys = new Dictionary<Key, ButtonControl>();

        private Keyboard() : base("Keyboard")
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (key != Key.None)
                {
                    _keys[key] = Add(new ButtonControl(ControlName(key)));
                }
            }
        }

        /// <summary>
        /// Always present in this stub, as are Mouse.current and Gamepad.current, whereas in Unity
        /// current is null while no such device is connected.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        public ButtonControl this[Key key] => _keys[key];

        // Path names as Unity's: "space", "leftShift", "1" for Digit1.
        private static string ControlName(Key key)
        {
            var name = key.ToString();
            return name.StartsWith("Digit", StringComparison.Ordinal) ? name.Substring(5) : char.ToLowerInvariant(name[0]) + name.Substring(1);
        }
    }

    public class Mouse : InputDevice
    {
        private Mouse() : base("Mouse")
        {
            leftButton = Add(new ButtonControl("leftButton"));
            rightButton = Add(new ButtonControl("rightButton"));
            middleButton = Add(new ButtonControl("middleButton"));
            delta = Add(new Vector2Control("delta", true));
            scroll = Add(new Vector2Control("scroll", true));
        }

        public static Mouse current { get; } = new Mouse();

        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public Vector2Control delta { get; }
        public Vector2Control scroll { get; }
    }

    public class Gamepad : InputDevice
    {
        private Gamepad() : base("Gamepad")
        {
            leftStick = Add(new Vector2Control("leftStick"));
            rightStick = Add(new Vector2Control("rightStick"));
            dpad = Add(new Vector2Control("dpad"));
            buttonSouth = Add(new ButtonControl("buttonSouth"));
            buttonEast = Add(new ButtonControl("buttonEast"));
            buttonWest = Add(new ButtonControl("buttonWest"));
            buttonNorth = Add(new ButtonControl("buttonNorth"));
            leftShoulder = Add(new ButtonControl("leftShoulder"));
            rightShoulder = Add(new ButtonControl("rightShoulder"));
            leftTrigger = Add(new ButtonControl("leftTrigger"));
            rightTrigger = Add(new ButtonControl("rightTrigger"));
            leftStickButton = Add(new ButtonControl("leftStickPress"));
            rightStickButton = Add(new ButtonControl("rightStickPress"));
            startButton = Add(new ButtonControl("start"));
            selectButton = Add(new ButtonControl("select"));
        }

        public static Gamepad current { get; } = new Gamepad();

        public Vector2Control leftStick { get; }
        public Vector2Control rightStick { get; }
        public Vector2Control dpad { get; }
        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public ButtonControl leftTrigger { get; }
        public ButtonControl rightTrigger { get; }
        public ButtonControl leftStickButton { get; }
        public ButtonControl rightStickButton { get; }
        public ButtonControl startButton { get; }
        public ButtonControl selectButton { get; }
    }
}
