/*
 * Tests the controls list that replaces each layout's prompts panel. Each device column (kb, pad,
 * ps5) is checked as text: section headings, "*" for a changed input, "~" for the selected cell
 * and "(fixed)" for inputs that cannot be rebound. The tests also check that the list rebuilds
 * after a new mod keybind or a binding reset while keeping the selection. Icons.For and Icons.Word
 * are checked against device types, including the paths that have no icon.
 */
using System.Linq;
using BrigadeModMenu;
using UnityEngine;
using Xunit;

namespace RebindControls.Tests
{
    public class ListTests
    {
        [Fact]
        public void R4_EachLayoutPanelShowsTheListInsteadOfThePrompts()
        {
            // Opening the Controls tab and letting two frames run builds the lists.
            var world = World.Start("Gameplay/OpenPauseMenu/0=<Keyboard>/p|<Keyboard>/escape\n", "tab Controls", "frames 2");

            Assert.All(Resources.FindObjectsOfTypeAll<RectTransform>().Where(t => t.name == "Prompts_Panel"),
                       p => Assert.False(p.gameObject.activeSelf));
            string kb = world.Do("show kb");
            Assert.StartsWith("Click a key, then press the new one within 5 seconds.", kb);
            Assert.Contains("\nIn Missions\nMove | W A S D\n", kb);
            // The saved Pause change shows as P with "*"; Quick Stats keeps its default.
            Assert.Contains("\nPause | P*\nQuick Stats | Tab\n", kb);
            // Fixed keys show their icon names and cannot be clicked into a listen.
            Assert.Contains("\nMenus\nSelect | key_pc_enter(fixed) key_pc_space(fixed)\n", kb);
            Assert.Contains("\nExample Mod\nPhoto Mode | F2\nHide HUD | H\nReset | Reset All Keys\n", kb);
            // The same action maps to different icons on Xbox-style and PlayStation pads.
            Assert.Equal("Close Quick Chat | key_xbox_b", world.Row("pad", "Close Quick Chat"));
            Assert.Equal("Close Quick Chat | key_playstation_circle", world.Row("ps5", "Close Quick Chat"));
            Assert.Equal("Reset | Reset All Buttons", world.Row("ps5", "Reset"));

            // A mod, the pad type and a binding change each rebuild it, and the selection stays.
            world.Do("mode Gamepad Gamepad", "select pad 0 Fast Forward");
            // A keybind added after start gets its own section, headed by its ModId.
            Keybinds.Add(new Keybind { ModId = "zoom.mod", Id = "zoom", DefaultKeyboard = "<Keyboard>/z", DefaultGamepad = "<Gamepad>/leftTrigger" });
            // Rows[2] is Pause, so this drops the saved keyboard change.
            GameControls.Reset(GameControls.Rows[2].Keys[0]);
            string pad = world.Do("frames 31", "show pad");
            // The pad selection survives the rebuild and is still marked "~".
            Assert.Contains("\nFast Forward | RT~\n", pad);
            Assert.Contains("\nzoom.mod\nzoom | LT\n", pad);
            Assert.Contains("selected: pad 0 Fast Forward", pad);
            // With its change reset, Pause shows the escape icon and no "*".
            Assert.Equal("Pause | key_pc_esc", world.Row("kb", "Pause"));
        }

        [Fact]
        public void Icons_ForAndWord_FollowTheDevice()
        {
            World.Start();

            // For returns a sprite named for the device, or null when there is no icon: a plain
            // letter, the SteamDeck type or a path without a device.
            Assert.Equal("key_pc_esc", Icons.For("<Keyboard>/escape", InputDeviceType.Keyboard).name);
            Assert.Equal("key_pc_mouse2", Icons.For("<Mouse>/rightButton", InputDeviceType.Keyboard).name);
            Assert.Null(Icons.For("<Keyboard>/f", InputDeviceType.Keyboard));
            Assert.Equal("key_xbox_a", Icons.For("<Gamepad>/buttonSouth", InputDeviceType.Gamepad).name);
            Assert.Equal("key_playstation_cross", Icons.For("<Gamepad>/buttonSouth", InputDeviceType.PlayStation).name);
            Assert.Null(Icons.For("<Gamepad>/buttonSouth", InputDeviceType.SteamDeck));
            Assert.Null(Icons.For("escape", InputDeviceType.Keyboard));

            // Word shows a dash for an empty path and uses device-specific words, and for a
            // control it has no word for it falls back to the text after the last '/'.
            Assert.Equal("—", Icons.Word("", InputDeviceType.Keyboard));
            Assert.Equal("Esc", Icons.Word("<Keyboard>/escape", InputDeviceType.Keyboard));
            Assert.Equal("M1", Icons.Word("<Mouse>/leftButton", InputDeviceType.Keyboard));
            Assert.Equal("F", Icons.Word("<Keyboard>/f", InputDeviceType.Keyboard));
            Assert.Equal("LT", Icons.Word("<Gamepad>/leftTrigger", InputDeviceType.Gamepad));
            Assert.Equal("L2", Icons.Word("<Gamepad>/leftTrigger", InputDeviceType.PlayStation));
            Assert.Equal("Share", Icons.Word("<Gamepad>/select", InputDeviceType.PlayStation));
            Assert.Equal("Select", Icons.Word("<Gamepad>/select", InputDeviceType.Gamepad));
            Assert.Equal("trigger", Icons.Word("<Joystick>/trigger", InputDeviceType.Gamepad));
        }
    }
}
