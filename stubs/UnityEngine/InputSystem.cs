// Stand-in for Unity's Input System package (not the package itself): keyboard and mouse controls and
// input actions with bindings. The host presses and releases controls; the changes take effect at the
// start of the next frame, when enabled actions bound to them raise started and performed.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key { A, D, F, S, W, LeftShift, Escape, UpArrow, DownArrow, LeftArrow, RightArrow }
    public enum InputActionType { Value, Button }

    public class ButtonControl
    {
        internal ButtonControl(string path) { this.path = path; }

        internal int m_PressFrame = -1;

        internal string path { get; }
        public bool isPressed { get; internal set; }
        public bool wasPressedThisFrame => m_PressFrame == Time.frameCount;
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(string path) : base(path) { }
    }

    public class Keyboard
    {
        private readonly Dictionary<Key, KeyControl> m_Keys = new Dictionary<Key, KeyControl>();

        internal Keyboard()
        {
            foreach (Key k in Enum.GetValues(typeof(Key)))
            {
                string n = k.ToString();
                m_Keys[k] = new KeyControl("<Keyboard>/" + char.ToLowerInvariant(n[0]) + n.Substring(1));
            }
        }

        public static Keyboard current { get; internal set; } = new Keyboard();

        public KeyControl escapeKey => m_Keys[Key.Escape];
        public KeyControl fKey => m_Keys[Key.F];

        internal IEnumerable<KeyControl> allKeys => m_Keys.Values;
    }

    public class Mouse
    {
        public static Mouse current { get; internal set; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl("<Mouse>/leftButton");
        public ButtonControl rightButton { get; } = new ButtonControl("<Mouse>/rightButton");
    }

    public class InputAction
    {
        public struct CallbackContext
        {
        }

        public struct CompositeSyntax
        {
            internal InputAction m_Action;

            public CompositeSyntax With(string part, string path)
            {
                m_Action.m_Parts.Add((part, path));
                return this;
            }
        }

        private readonly List<string> m_Bindings = new List<string>();
        internal readonly List<(string part, string path)> m_Parts = new List<(string, string)>();

        /// <summary>
        /// The name and type are dropped here, so Button and Value actions behave alike; Unity
        /// keeps both and uses the type to decide when callbacks fire.
        /// </summary>
        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            if (binding != null) m_Bindings.Add(binding);
        }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;

        /// <summary>
        /// The composite name is ignored, and the parts are read only by ReadValue&lt;Vector2&gt;
        /// as Up, Down, Left and Right; Unity builds whichever composite the name asks for.
        /// </summary>
        public CompositeSyntax AddCompositeBinding(string composite) => new CompositeSyntax { m_Action = this };

        public void Enable()
        {
            if (!InputSystem.s_Enabled.Contains(this)) InputSystem.s_Enabled.Add(this);
        }

        public void Disable()
        {
            InputSystem.s_Enabled.Remove(this);
        }

        /// <summary>A button's value is 1 while pressed; a 2D vector composite sums its pressed parts and normalizes.</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            object value;
            if (typeof(TValue) == typeof(Vector2))
            {
                var v = new Vector2();
                foreach (var (part, path) in m_Parts)
                {
                    if (!InputSystem.Find(path).isPressed) continue;
                    if (part == "Up") v.y += 1f; else if (part == "Down") v.y -= 1f;
                    else if (part == "Left") v.x -= 1f; else if (part == "Right") v.x += 1f;
                }
                float m = v.magnitude;
                value = m > 1f ? v * (1f / m) : v;
            }
            else
            {
                bool pressed = m_Bindings.Exists(p => InputSystem.Find(p).isPressed);
                value = pressed ? 1f : 0f;
            }
            return (TValue)value;
        }

        internal void OnControlChanged(ButtonControl control, bool pressed)
        {
            if (!m_Bindings.Contains(control.path) && !m_Parts.Exists(p => p.path == control.path)) return;
            var ctx = new CallbackContext();
            // Here a release raises nothing, and a press raises started then performed with an
            // empty context. A Unity action also raises canceled, and its context carries the
            // control and value.
            if (!pressed) return;
            started?.Invoke(ctx);
            performed?.Invoke(ctx);
        }
    }

    public class InputActionMap
    {
        private readonly List<InputAction> m_Actions = new List<InputAction>();

        public InputActionMap(string name) { }

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null)
        {
            var action = new InputAction(name, type, binding);
            m_Actions.Add(action);
            return action;
        }

        public void Enable() { foreach (InputAction a in m_Actions) a.Enable(); }
        public void Disable() { foreach (InputAction a in m_Actions) a.Disable(); }
    }

    public static class InputSystem
    {
        internal static readonly List<InputAction> s_Enabled = new List<InputAction>();
        private static readonly List<(ButtonControl control, bool pressed)> s_Queue = new List<(ButtonControl, bool)>();

        internal static ButtonControl Find(string path)
        {
            if (path == Mouse.current.leftButton.path) return Mouse.current.leftButton;
            if (path == Mouse.current.rightButton.path) return Mouse.current.rightButton;
            foreach (KeyControl k in Keyboard.current.allKeys)
                if (string.Equals(k.path, path, StringComparison.OrdinalIgnoreCase)) return k;
            throw new ArgumentException("No such control: " + path);
        }

        internal static void Queue(string path, bool pressed) => s_Queue.Add((Find(path), pressed));

        /// <summary>Applies the queued presses and releases at the start of a frame.</summary>
        internal static void Flush()
        {
            var queue = s_Queue.ToArray();
            s_Queue.Clear();
            foreach (var (control, pressed) in queue)
            {
                if (control.isPressed == pressed) continue;
                control.isPressed = pressed;
                if (pressed) control.m_PressFrame = Time.frameCount;
                foreach (InputAction a in s_Enabled.ToArray()) a.OnControlChanged(control, pressed);
            }
        }

        internal static void Reset()
        {
            s_Enabled.Clear();
            s_Queue.Clear();
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
        }
    }
}
