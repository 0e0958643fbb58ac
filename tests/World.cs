using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BrigadeModMenu;
using Example;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RebindControls.Tests
{
    /// <summary>
    /// The example's host on a fresh game, with what it and the mod's log print. The mods' state is
    /// static and shared by every test, so what the last test left is put back first, and time moves
    /// on past every timer.
    /// </summary>
    internal sealed class World
    {
        private readonly StringWriter _output = new StringWriter();
        public readonly Host Host;

        public World(string saved = null)
        {
            foreach (UnityEngine.Object o in Resources.FindObjectsOfTypeAll<UnityEngine.Object>())
                if (!(o is Component)) UnityEngine.Object.DestroyImmediate(o);
            if (Keyboard.current != null) foreach (KeyControl key in Keyboard.current.allKeys) key.isPressed = false;
            foreach (string path in new[] { "<Mouse>/leftButton", "<Gamepad>/buttonWest", "<Gamepad>/buttonNorth" })
                if (InputSystem.FindControl(path) is ButtonControl button) button.isPressed = false;
            Keybinds.Registered.Clear();
            GameControls.Rows.Clear();
            GameControls.Overrides.Clear();
            var defaults = typeof(GameControls).GetField("Defaults", BindingFlags.NonPublic | BindingFlags.Static);
            ((System.Collections.IDictionary)defaults.GetValue(null)).Clear();
            ControlsUi.FocusSection = null;
            Time.unscaledTime += 10f;
            Paths.ConfigPath = Directory.CreateTempSubdirectory("RebindControlsTest").FullName;
            if (saved != null) File.WriteAllText(SavedPath, saved);
            Console.SetOut(_output);
            Host = new Host(_output);
        }

        public static string SavedPath => Path.Combine(Paths.ConfigPath, "RebindControls.txt");

        /// <summary>Starts the host and runs the commands.</summary>
        public static World Start(string saved = null, params string[] commands)
        {
            var world = new World(saved);
            world.Host.Start();
            world.Do(commands);
            return world;
        }

        /// <summary>All that was printed, the log included.</summary>
        public string Output => _output.ToString();

        /// <summary>What the commands print, the log included.</summary>
        public string Do(params string[] commands)
        {
            int at = _output.GetStringBuilder().Length;
            foreach (string command in commands) Host.Run(command);
            return _output.ToString().Substring(at);
        }

        /// <summary>The row of a column as show prints it.</summary>
        public string Row(string column, string label)
        {
            foreach (string line in Do("show " + column).Split('\n'))
                if (line.StartsWith(label + " |") || line.TrimEnd() == label) return line.TrimEnd();
            return null;
        }
    }
}
