using System;
using System.Collections.Generic;
using BrigadeModMenu;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace RebindControls
{
    /// <summary>
    /// Listens for a key or a button. While a listen is running, every enabled input action is
    /// switched off, so no screen keeps acting on the press. The listen gives up after
    /// <see cref="Seconds"/>.
    /// </summary>
    internal static class Capture
    {
        internal const float Seconds = 5f;

        /// <summary>
        /// Non-null exactly while a listen runs. Text shows a countdown only for the slot with this
        /// id.
        /// </summary>
        private static string _id;
        private static bool _pad;
        private static bool _armed;          // nothing held when the listen began; pressing counts
        private static bool _releasing;
        private static float _endAt;
        private static float _nextRescan;
        private static Action<string> _set;

        // Also until what ended the listen is let go, so that a Delete just captured is no reset.
        internal static bool Active => _id != null || _releasing;

        internal static string Text(string id)
        {
            // Whole seconds rounded up, with a floor of 1. For example, 4.2 s left shows 5, and
            // 0.3 s left shows 1 rather than 0.
            int left = Mathf.Max(1, Mathf.CeilToInt(_endAt - Time.unscaledTime));
            return _id != id ? null : Lang.F(_pad ? "Press a button… {0}" : "Press a key… {0}", left);
        }

        /// <summary>Same call, second press: gives up and leaves the value unchanged.</summary>
        internal static void Start(string id, bool pad, Action<string> set)
        {
            // Starting the slot already being listened to ends the listen instead. The inputs then
            // come back only after release.
            if (_id == id) { Stop(); return; }
            _id = id;
            _pad = pad;
            _set = set;
            // The click or button that opened the slot is probably still down. Nothing counts
            // until everything has been let go once.
            _armed = false;
            _endAt = Time.unscaledTime + Seconds;
            // During release the inputs are already off; the new listen resumes from there
            if (!_releasing) Pause();
            _releasing = false;
        }

        internal static void Tick()
        {
            if (_releasing)
            {
                // Keeping the actions off until release stops the key just captured from also
                // triggering its game action.
                if (!AnyHeld()) { _releasing = false; Resume(); }    // until every key is up
                return;
            }
            if (_id == null) return;
            // Re-disables actions the game turned back on during the listen, at most four times a
            // second.
            KeepPaused();
            if (Time.unscaledTime >= _endAt) { Stop(); return; }
            if (!_armed) { if (!AnyHeld()) _armed = true; return; }   // hold-from-before cannot count
            string path = _pad ? PadPressed() : KeyPressed();
            if (path == null) return;
            // Stop clears _set, so the callback is copied first. The listen has ended before the
            // callback runs.
            var set = _set;
            Stop();
            try { set?.Invoke(path); } catch (Exception e) { RebindControlsMod.Log.Warning("setting the control: " + e.Message); }
        }

        /// <summary>Ends the listen. The inputs come back after everything is let go.</summary>
        private static void Stop()
        {
            _id = null;
            _set = null;
            _releasing = true;
        }

        /// <summary>Leaving the screen: whatever was being listened for is off for good.</summary>
        internal static void Abort()
        {
            // Unlike Stop, inputs come back at once without waiting for keys to be released.
            _id = null;
            _set = null;
            _releasing = false;
            Resume();
        }

        private static void Pause()
        {
            Keybinds.Suspended = true;
            _nextRescan = 0f;    // go now, not on the 0.25 s cadence: this runs the frame a slot is opened
            KeepPaused();
        }

        /// <summary>
        /// Disables every enabled action under every map again, since the game may re-enable
        /// actions on its own. Each disabled action is remembered once, by pointer, in
        /// <see cref="Paused"/>, and <see cref="Resume"/> re-enables everything remembered.
        /// </summary>
        private static void KeepPaused()
        {
            if (Time.unscaledTime < _nextRescan) return;
            // Four times a second.
            _nextRescan = Time.unscaledTime + 0.25f;
            foreach (var asset in Resources.FindObjectsOfTypeAll<InputActionAsset>())
            {
                if (asset == null) continue;
                var maps = asset.actionMaps;
                for (int m = 0; m < maps.Count; m++)
                {
                    var actions = maps[m]?.actions;
                    if (actions == null) continue;
                    for (int a = 0; a < actions.Count; a++)
                    {
                        var action = actions[a];
                        // An action the game had disabled before the listen never enters Paused,
                        // so Resume leaves it disabled.
                        if (action == null || !action.enabled) continue;   // one already disabled is left alone
                        action.Disable();
                        // Compared by the native Pointer, since a different wrapper may come back
                        // for the same action on each rescan.
                        if (!Paused.Exists(p => p.Pointer == action.Pointer)) Paused.Add(action);
                    }
                }
            }
        }

        private static readonly List<InputAction> Paused = new List<InputAction>();

        private static void Resume()
        {
            foreach (var action in Paused)
            {
                // A wrapper whose native object was collected cannot be enabled, so it is skipped.
                try { if (action != null && !action.WasCollected) action.Enable(); }
                catch { }           // a map reloaded meanwhile
            }
            Paused.Clear();
            Keybinds.Suspended = false;
        }

        /// <summary>Is anything being held at all?</summary>
        private static bool AnyHeld()
        {
            var keyboard = Keyboard.current;
            // anyKey covers only the keyboard. Mouse and pad buttons are checked one by one by
            // name.
            if (keyboard != null && keyboard.anyKey.isPressed) return true;
            var mouse = Mouse.current;
            if (mouse != null)
                foreach (var n in MouseButtons)
                    if (Button(mouse, n)?.isPressed == true) return true;
            var pads = Gamepad.all;
            for (int i = 0; i < pads.Count; i++)
                foreach (var n in PadButtons)
                    if (Button(pads[i], n)?.isPressed == true) return true;
            return false;
        }

        private static string KeyPressed()
        {
            var keyboard = Keyboard.current;
            // The anyKey test avoids walking every key on frames when nothing is pressed.
            if (keyboard != null && keyboard.anyKey.isPressed)
            {
                var keys = keyboard.allKeys;
                for (int i = 0; i < keys.Count; i++)
                    if (keys[i] != null && keys[i].isPressed) return "<Keyboard>/" + keys[i].name;
            }
            var mouse = Mouse.current;
            if (mouse != null)
                foreach (var n in MouseButtons)
                    if (Button(mouse, n)?.isPressed == true) return "<Mouse>/" + n;
            return null;
        }

        // The pad controls, in the order they are checked: face, shoulders, triggers, menu
        // buttons, stick clicks, arrows, stick directions.
        private static readonly string[] PadButtons =
        {
            "buttonSouth", "buttonEast", "buttonWest", "buttonNorth",
            "leftShoulder", "rightShoulder", "leftTrigger", "rightTrigger",
            "start", "select", "leftStickPress", "rightStickPress",
            "dpad/up", "dpad/down", "dpad/left", "dpad/right",
            "leftStick/up", "leftStick/down", "leftStick/left", "leftStick/right",
            "rightStick/up", "rightStick/down", "rightStick/left", "rightStick/right",
        };

        private static readonly string[] MouseButtons =
        {
            "leftButton", "rightButton", "middleButton", "backButton", "forwardButton",
        };

        private static string PadPressed()
        {
            var pads = Gamepad.all;
            for (int i = 0; i < pads.Count; i++)
                foreach (var n in PadButtons)
                    if (Button(pads[i], n)?.isPressed == true) return "<Gamepad>/" + n;
            return null;
        }

        /// <summary>
        /// Returns null when the control is missing or is not a ButtonControl.
        /// </summary>
        private static ButtonControl Button(InputDevice device, string name)
        {
            // A throw here would defeat the whole listen, so all names go through the same guard.
            try { return device?.TryGetChildControl(name)?.TryCast<ButtonControl>(); } catch { return null; }
        }
    }
}
