/*
 * Tests the controls page beyond plain listing. These cover clash marking, keyboard and pad
 * navigation between cells and the tab, and scroll positions. They also cover opening the page at
 * a named section and mod keybinds whose labels throw or return null. Tests either start World
 * with saved changes or add keybinds before Host.Start, then drive input commands and read each
 * column as text.
 */
using System;
using System.Linq;
using BrigadeModMenu;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RebindControls.Tests
{
    public class PageTests
    {
        [Fact]
        public void R8_AChangedBindingThatClashesMarksBothCells()
        {
            // Ping is changed to E, which Emote uses by default, and Ready to Enter, which Select
            // holds as a fixed key.
            var world = World.Start("Gameplay/SmartPing/0=<Keyboard>/e|<Mouse>/middleButton\nUI/Ready/0=<Keyboard>/enter|<Keyboard>/r\n",
                                    "tab Controls", "frames 2");
            string kb = world.Do("show kb");

            // A clash adds a red legend to the first line of the list.
            Assert.Contains("<color=#E8524A>Red: also used by another control.</color>", kb.Split('\n')[0]);
            // Both cells of a clash get "!"; the changed one also keeps "*".
            Assert.Contains("\nEmote | E!\n", kb);
            Assert.Contains("\nPing | E*!\n", kb);
            Assert.Contains("\nReady | key_pc_enter*!\n", kb);
            // Fixed cells are never marked, even when a changed cell clashes with them.
            Assert.Contains("\nSelect | key_pc_enter(fixed) key_pc_space(fixed)\n", kb);
        }

        [Fact]
        public void Conflicts_CountWithinOneMapAndOneDeviceClassOnceOneIsChanged()
        {
            var world = new World("UI/NextCategory/0=<Keyboard>/x|<Keyboard>/e\n");
            // This mod bind shares E with Emote, but neither is changed, so no clash is counted.
            Keybinds.Add(new Keybind { ModId = "same", Id = "emote", DefaultKeyboard = "<Keyboard>/e" });
            Keybinds.Add(new Keybind { ModId = "same", Id = "pad", DefaultKeyboard = "<Keyboard>/o", DefaultGamepad = "<Gamepad>/buttonSouth" });
            // A gamepad path in a keyboard cell falls in another device class, so it never clashes
            // with keyboard keys.
            Keybinds.All()[1].Keyboard = "<Gamepad>/start";
            world.Host.Start();
            string kb = world.Do("tab Controls", "frames 2", "show kb");

            Assert.DoesNotContain("!", kb);
            Assert.Contains("\nPrevious / Next Tab | Q X*\n", kb);
            Assert.Contains("\nemote | E\n", kb);
        }

        [Fact]
        public void R9_NavigationWalksRowsColumnsAndTheTab()
        {
            var world = World.Start(null, "mode Keyboard Keyboard", "tab Controls", "frames 2");
            Assert.Contains("selected: kb 0 Move; scroll 0", world.Do("show kb"));

            // Moving right past the last keyboard cell enters the pad column.
            world.Do("nav right", "nav right", "nav right", "nav down", "nav down", "nav right");
            Assert.Contains("selected: pad 0 Pause", world.Do("show pad"));
            // Moving left past the first keyboard cell selects the Controls tab button.
            world.Do("nav left", "nav left", "frames 1");
            Assert.Contains("selected: Controls_Button", world.Do("show kb"));
            world.Do("nav right", "frames 1");
            // Coming back from the tab selects the first keyboard cell of Move.
            Assert.Equal("Move | W~ A S D", world.Row("kb", "Move"));

            world.Do("select kb 0 Photo Mode", "frames 1");
            Assert.Contains("selected: kb 0 Photo Mode; scroll 1949", world.Do("show kb"));
            world.Do("mouse 1100 500 1", "frames 1");
            // A wheel value of 1 moves the scroll from 1949 to 1889, 60 per step.
            Assert.Contains("scroll 1889", world.Do("show ps5"));
            world.Do("mode Mouse", "mouse 1500 500 -2", "frames 1");
            // In Mouse mode a wheel value of -2 moves it the other way by 120, from 1889 to 2009.
            Assert.Contains("scroll 2009", world.Do("show kb"));

            var glow = Resources.FindObjectsOfTypeAll<Image>().Where(i => i.name == "Glow");
            world.Do("click kb 0 Emote", "frames 3");
            float[] first = glow.Select(i => i.color.a).ToArray();
            world.Do("frames 3");
            // While listening, the glow's alpha changes from frame to frame.
            Assert.NotEqual(first, glow.Select(i => i.color.a).ToArray());
        }

        [Fact]
        public void Navigation_GoesToTheNearestCellOfShortAndEmptyLines()
        {
            var world = World.Start(null, "mode Keyboard Keyboard", "tab Controls", "frames 2");

            // Going down from Move's fourth key into rows with fewer cells lands on the nearest
            // cell, which is the first.
            Assert.Contains("selected: kb 0 Pause", world.Do("select kb 3 Move", "nav down", "nav down", "show kb"));
            // Hide HUD has no pad cell, so moving right lands on the nearest row that has one.
            Assert.Contains("selected: pad 0 Photo Mode", world.Do("select kb 0 Hide HUD", "nav right", "show kb"));
            Assert.Contains("selected: pad 0 Reset", world.Do("nav down", "show kb"));
            Assert.Contains("selected: kb 0 Reset", world.Do("nav left", "show kb"));
            Assert.Contains("selected: kb 0 Hide HUD", world.Do("nav up", "show kb"));
        }

        [Fact]
        public void R10_OpenEditorOpensTheTabAtTheSection()
        {
            // Opening a mod's section scrolls to it and selects its first keyboard cell.
            var world = World.Start(null, "open ExampleMod", "frames 2");
            Assert.Contains("selected: kb 0 Photo Mode; scroll 2126", world.Do("show kb"));

            // The game: prefix names one of the game's own sections, here UI.
            world.Do("tab Video", "frames 2", "open game:UI", "frames 2");
            Assert.Contains("selected: kb 0 Previous / Next Tab; scroll 1146", world.Do("show kb"));

            world.Do("tab Video", "frames 2");
            // With the settings panel inactive, opening does nothing and no section is kept.
            UnityEngine.Object.FindObjectsOfType<SettingsPanel>()[0].gameObject.SetActive(false);
            world.Do("open ExampleMod");
            Assert.Null(ControlsUi.FocusSection);
        }

        [Fact]
        public void R11_ModKeybindsListRebindAndReset()
        {
            var world = new World();
            // A label that throws and a label that returns null both fall back to the Id.
            Keybinds.Add(new Keybind { ModId = "fx", Id = "boom", Label = () => throw new InvalidOperationException(), DefaultKeyboard = "<Keyboard>/b" });
            // KeyboardOnly leaves the pad cell empty, so the pad row shows only the label.
            Keybinds.Add(new Keybind { ModId = "fx", Id = "quiet", Label = () => null, DefaultKeyboard = "<Keyboard>/u", KeyboardOnly = true });
            world.Host.Start();
            string kb = world.Do("mode Keyboard Keyboard", "tab Controls", "frames 2", "show kb");

            Assert.Contains("\nfx\nboom | B\nquiet | U\nExample Mod\nPhoto Mode | F2\n", kb);
            Assert.Equal("quiet", world.Row("pad", "quiet"));
            world.Do("click kb 0 boom", "frames 1", "press <Keyboard>/n", "frames 31");
            Assert.Equal("boom | N*~", world.Row("kb", "boom"));
            // Backspace on the selected cell puts its default back once the listen has ended.
            world.Do("press <Keyboard>/backspace", "frames 31");
            Assert.Equal("boom | B~", world.Row("kb", "boom"));
        }
    }
}
