// Stand-in for Unity's Input System devices and controls: a keyboard, a mouse and gamepads with
// their controls named as Unity names them. The host connects devices and sets the state of their
// controls; nothing is read from real hardware.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.Utilities
{
    /// <summary>A read-only view of a list. A class here, so that a null check on it compiles.</summary>
    public sealed class ReadOnlyArray<T> : IEnumerable<T>
    {
        private readonly IList<T> _items;

        public ReadOnlyArray(IList<T> items) { _items = items; }

        public int Count => _items.Count;
        public T this[int index] => _items[index];

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        private bool _pressed;
        private int _pressedFrame = -1;

        /// <summary>Set by the host; going down marks the frame it happened on.</summary>
        public virtual bool isPressed
        {
            get => _pressed;
            set
            {
                if (value && !_pressed) _pressedFrame = Time.frameCount;
                _pressed = value;
            }
        }

        public bool wasPressedThisFrame => isPressed && _pressedFrame == Time.frameCount;
    }

    public sealed class KeyControl : ButtonControl { }

    public sealed class Vector2Control : InputControl
    {
        /// <summary>Set by the host.</summary>
        public Vector2 value { get; set; }

        public Vector2 ReadValue() => value;
    }
}

namespace UnityEngine.InputSystem
{
    public class InputControl : Il2CppObjectBase
    {
        private readonly List<InputControl> _children = new List<InputControl>();

        public string name { get; internal set; }
        /// <summary>The name shown to a player: the control's name with a capital first letter.</summary>
        public string displayName => char.ToUpperInvariant(name[0]) + name.Substring(1);

        internal T Add<T>(string controlName) where T : InputControl, new()
        {
            var control = new T { name = controlName };
            _children.Add(control);
            return control;
        }

        /// <summary>A control below this one by its path, such as "dpad/up"; null where there is none.</summary>
        public InputControl TryGetChildControl(string path)
        {
            InputControl at = this;
            foreach (string part in path.Split('/'))
                if ((at = at._children.Find(c => c.name == part)) == null) return null;
            return at;
        }
    }

    public class InputDevice : InputControl { }

    public sealed class Keyboard : InputDevice
    {
        private const string Named =
            "space enter tab backquote quote semicolon comma period slash backslash leftBracket rightBracket minus equals " +
            "leftShift rightShift leftAlt rightAlt leftCtrl rightCtrl leftMeta rightMeta contextMenu escape " +
            "leftArrow rightArrow upArrow downArrow backspace pageDown pageUp home end insert delete " +
            "capsLock numLock printScreen scrollLock pause numpadEnter numpadDivide numpadMultiply numpadPlus " +
            "numpadMinus numpadPeriod numpadEquals";

        private readonly List<KeyControl> _keys = new List<KeyControl>();

        public Keyboard()
        {
            name = "Keyboard";
            anyKey = new AnyKeyControl(this);
            IEnumerable<string> keys = Named.Split(' ')
                .Concat("abcdefghijklmnopqrstuvwxyz1234567890".Select(c => c.ToString()))
                .Concat(Enumerable.Range(0, 10).Select(n => "numpad" + n))
                .Concat(Enumerable.Range(1, 12).Select(n => "f" + n));
            foreach (string key in keys) _keys.Add(Add<KeyControl>(key));
        }

        public static Keyboard current => InputSystem.Devices.OfType<Keyboard>().LastOrDefault();

        public ButtonControl anyKey { get; }
        public ReadOnlyArray<KeyControl> allKeys => new ReadOnlyArray<KeyControl>(_keys);
        public KeyControl deleteKey => (KeyControl)TryGetChildControl("delete");
        public KeyControl backspaceKey => (KeyControl)TryGetChildControl("backspace");

        /// <summary>Pressed while any key is.</summary>
        private sealed class AnyKeyControl : ButtonControl
        {
            private readonly Keyboard _keyboard;

            public AnyKeyControl(Keyboard keyboard) { _keyboard = keyboard; name = "anyKey"; }

            public override bool isPressed => _keyboard._keys.Exists(k => k.isPressed);
        }
    }

    public sealed class Mouse : InputDevice
    {
        public Mouse()
        {
            name = "Mouse";
            foreach (string button in new[] { "leftButton", "rightButton", "middleButton", "backButton", "forwardButton" })
                Add<ButtonControl>(button);
            position = Add<Vector2Control>("position");
            scroll = Add<Vector2Control>("scroll");
        }

        public static Mouse current => InputSystem.Devices.OfType<Mouse>().LastOrDefault();

        public Vector2Control position { get; }
        /// <summary>The wheel's movement this frame.</summary>
        public Vector2Control scroll { get; }
    }

    public sealed class Gamepad : InputDevice
    {
        public Gamepad()
        {
            name = "Gamepad";
            foreach (string button in new[] { "buttonSouth", "buttonEast", "buttonWest", "buttonNorth", "leftShoulder",
                                              "rightShoulder", "leftTrigger", "rightTrigger", "start", "select",
                                              "leftStickPress", "rightStickPress" })
                Add<ButtonControl>(button);
            foreach (string stick in new[] { "dpad", "leftStick", "rightStick" })
            {
                InputControl control = Add<InputControl>(stick);
                foreach (string direction in new[] { "up", "down", "left", "right" }) control.Add<ButtonControl>(direction);
            }
        }

        public static ReadOnlyArray<Gamepad> all => new ReadOnlyArray<Gamepad>(InputSystem.Devices.OfType<Gamepad>().ToList());

        public ButtonControl buttonWest => (ButtonControl)TryGetChildControl("buttonWest");
    }

    public static class InputSystem
    {
        internal static readonly List<InputDevice> Devices = new List<InputDevice>();

        /// <summary>Connects a new device of type T.</summary>
        public static T AddDevice<T>() where T : InputDevice, new()
        {
            var device = new T();
            Devices.Add(device);
            return device;
        }

        /// <summary>
        /// The first connected device's control at a path such as "&lt;Gamepad&gt;/dpad/up"; null where
        /// none has one.
        /// </summary>
        public static InputControl FindControl(string path)
        {
            int close = path?.IndexOf(">/") ?? -1;
            if (close < 1 || path[0] != '<') return null;
            string device = path.Substring(1, close - 1), control = path.Substring(close + 2);
            foreach (InputDevice d in Devices)
                if (d.name == device && d.TryGetChildControl(control) is InputControl found) return found;
            return null;
        }
    }
}
