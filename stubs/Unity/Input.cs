// Stand-in for the engine's API: input devices and actions, fed by EngineHost (no real engine here).
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public abstract class InputControl
    {
        internal abstract object Boxed { get; }
    }

    public class ButtonControl : InputControl
    {
        public bool isPressed { get; internal set; }
        public bool wasPressedThisFrame { get; internal set; }
        public float ReadValue() => isPressed ? 1f : 0f;
        internal override object Boxed => ReadValue();

        internal void Set(bool pressed)
        {
            if (pressed && !isPressed)
                wasPressedThisFrame = true;
            isPressed = pressed;
        }
    }

    public sealed class KeyControl : ButtonControl { }

    public sealed class Vector2Control : InputControl
    {
        internal Vector2 value;
        public Vector2 ReadValue() => value;
        internal override object Boxed => value;
    }
}

namespace UnityEngine.InputSystem
{
    public sealed class Mouse
    {
        public static Mouse current { get; internal set; } = new Mouse();

        public readonly Vector2Control position = new Vector2Control(), delta = new Vector2Control(), scroll = new Vector2Control();
        public readonly ButtonControl leftButton = new ButtonControl(), rightButton = new ButtonControl(), middleButton = new ButtonControl();

        internal InputControl Control(string name) => name switch
        {
            "position" => position, "delta" => delta, "scroll" => scroll,
            "leftButton" => leftButton, "rightButton" => rightButton, "middleButton" => middleButton,
            _ => null,
        };
    }

    public sealed class Keyboard
    {
        public static Keyboard current { get; internal set; } = new Keyboard();

        private readonly Dictionary<string, KeyControl> _keys = new Dictionary<string, KeyControl>();

        internal KeyControl Key(string name)
        {
            if (!_keys.TryGetValue(name, out KeyControl key))
                _keys[name] = key = new KeyControl();
            return key;
        }

        internal IEnumerable<KeyControl> AllKeys => _keys.Values;

        public KeyControl escapeKey => Key("escape");
        public KeyControl qKey => Key("q");
        public KeyControl eKey => Key("e");
        public KeyControl wKey => Key("w");
        public KeyControl aKey => Key("a");
        public KeyControl sKey => Key("s");
        public KeyControl dKey => Key("d");
        public KeyControl upArrowKey => Key("upArrow");
        public KeyControl downArrowKey => Key("downArrow");
        public KeyControl leftArrowKey => Key("leftArrow");
        public KeyControl rightArrowKey => Key("rightArrow");
    }

    public sealed class InputAction
    {
        public string name { get; }
        private readonly string _binding;

        public InputAction(string name = null, string binding = null)
        {
            this.name = name;
            _binding = binding;
        }

        // Bound by path: "<Mouse>/leftButton", "<Mouse>/position", "<Keyboard>/escape" ...
        private InputControl Control
        {
            get
            {
                if (string.IsNullOrEmpty(_binding))
                    return null;
                int slash = _binding.IndexOf('/');
                // Any name after <Keyboard>/ yields a key, because Key creates one on first use,
                // while Unity's keyboard has a fixed set of keys.
                string device = _binding.Substring(0, slash), control = _binding.Substring(slash + 1);
                if (device == "<Mouse>")
                    return Mouse.current.Control(control);
                return device == "<Keyboard>" ? Keyboard.current.Key(control) : null;
            }
        }

        /// <summary>
        /// This action needs no Enable() call, while a disabled action in Unity reports false here
        /// and default from ReadValue.
        /// </summary>
        public bool WasPressedThisFrame() => Control is ButtonControl b && b.wasPressedThisFrame;

        /// <summary>
        /// A control whose value is not of type T gives default here, while Unity throws an
        /// InvalidOperationException.
        /// </summary>
        public T ReadValue<T>() where T : struct => Control?.Boxed is T v ? v : default;
    }

    public sealed class InputActionReference : ScriptableObject
    {
        private InputAction _action;
        public InputAction action => _action;

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference._action = action;
            return reference;
        }
    }
}
