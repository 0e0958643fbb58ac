using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;

namespace BrigadeModMenu
{
    /// <summary>
    /// One mod's keybind: a keyboard and a gamepad binding path, each reading its default until set.
    /// </summary>
    public sealed class Keybind
    {
        public string ModId;
        public string ModName;
        public string Id;
        public Func<string> Label;
        public string DefaultKeyboard;
        public string DefaultGamepad;
        public bool KeyboardOnly;

        private string _keyboard, _gamepad;

        public string Keyboard { get => _keyboard ?? DefaultKeyboard; set => _keyboard = value; }
        public string Gamepad { get => _gamepad ?? DefaultGamepad; set => _gamepad = value; }
    }

    /// <summary>
    /// The mods' keybinds, in the order they were added, for the Controls page to list and rebind.
    /// </summary>
    public static class Keybinds
    {
        internal static readonly List<Keybind> Registered = new List<Keybind>();

        /// <summary>Goes up on each Add.</summary>
        public static int Version { get; private set; }

        /// <summary>Set while a key is being listened for; mods leave their keys alone meanwhile.</summary>
        public static bool Suspended { get; set; }

        /// <summary>Opens the keybind editor at a section: a mod id, or "game:" and a map.</summary>
        public static Action<string> OpenEditor;

        /// <summary>Registers a mod's keybind.</summary>
        public static void Add(Keybind keybind)
        {
            Registered.Add(keybind);
            Version++;
        }

        /// <summary>A new list of every keybind registered, in order.</summary>
        public static List<Keybind> All() => new List<Keybind>(Registered);

        /// <summary>The name a connected device gives the control at path; null where none has it.</summary>
        public static string DisplayName(string path) => InputSystem.FindControl(path)?.displayName;
    }
}
