/*
 * Tests capturing a new input after a cell is clicked. The listen counts down five seconds in the
 * row's label and ignores inputs that were already held when it started. It turns UI actions off
 * until the captured key is released, then writes the change to the asset and the saved file.
 * Delete or the West button puts a selected cell back, and Reset All restores one device class and
 * also ends any listen.
 */
using System.Linq;
using BrigadeModMenu;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace RebindControls.Tests
{
    public class RebindTests
    {
        /// <summary>
        /// Looks the action up on the only input asset present.
        /// </summary>
        private static InputAction Action(string name) =>
            Resources.FindObjectsOfTypeAll<InputActionAsset>().Single().FindAction(name);

        [Fact]
        public void R5_ClickingACellListensForTheNextKeyOrButton()
        {
            // The left mouse button is held before the click, so its release must not be taken as
            // the new input.
            var world = World.Start(null, "tab Controls", "frames 2", "down <Mouse>/leftButton", "frames 1");
            world.Do("click kb 0 Emote", "frames 1");
            // UI actions are off while listening, so the key being captured cannot also act on
            // menus.
            Assert.False(Action("UI/Ready").enabled);
            // The label row becomes the countdown, starting at 5.
            Assert.Equal("Press a key… 5 | E~", world.Row("kb", "Press a key… 5"));

            world.Do("frames 5", "up <Mouse>/leftButton", "frames 1", "down <Keyboard>/k", "frames 2");
            // K, pressed after the mouse is released, becomes the override.
            Assert.Equal("<Keyboard>/k", Action("Gameplay/ShowRadialMenu").bindings[0].overridePath);
            Assert.Contains("ShowRadialMenu/0=<Keyboard>/k|<Keyboard>/e", System.IO.File.ReadAllText(World.SavedPath));
            // UI actions stay off until K is released.
            Assert.False(Action("UI/Ready").enabled);
            world.Do("up <Keyboard>/k", "frames 1");
            Assert.True(Action("UI/Ready").enabled);

            Keybind photo = Keybinds.All()[0];
            // A mouse button is accepted for a keyboard cell.
            world.Do("click kb 0 Photo Mode", "frames 1", "press <Mouse>/backButton", "frames 1");
            // A pad cell ignores the keyboard key J and takes the next gamepad button.
            world.Do("click pad 0 Photo Mode", "frames 1", "press <Keyboard>/j", "press <Gamepad>/buttonNorth", "frames 1");
            Assert.Equal("<Mouse>/backButton", photo.Keyboard);
            Assert.Equal("<Gamepad>/buttonNorth", photo.Gamepad);
        }

        [Fact]
        public void Capture_WaitsForRelease_GivesUpAfterFiveSeconds_AndStopsOnASecondClick()
        {
            var world = World.Start(null, "tab Controls", "frames 2", "down <Keyboard>/space", "frames 1");
            world.Do("click kb 0 Emote", "wait 2.5");
            // After 2.5 of 5 seconds the countdown reads 3, the remaining time rounded up.
            Assert.StartsWith("Press a key… 3", world.Row("kb", "Press a key… 3"));
            world.Do("up <Keyboard>/space", "wait 2.6");
            // Past five seconds in total, the listen ends with the binding unchanged.
            Assert.Equal("Emote | E", world.Row("kb", "Emote"));

            // A second click on the listening cell ends the listen without a change.
            world.Do("down <Mouse>/leftButton", "frames 1", "click kb 0 Emote", "frames 1", "click kb 0 Emote", "frames 1");
            Assert.Equal("Emote | E", world.Row("kb", "Emote"));
            Assert.False(Action("UI/Ready").enabled);
            world.Do("up <Mouse>/leftButton", "frames 1", "press <Keyboard>/k", "frames 1");
            Assert.True(Action("UI/Ready").enabled);
            Assert.False(Action("Gameplay/ShowRadialMenu").enabled);
            // K pressed after the stopped listen is not captured and leaves no change.
            Assert.Empty(GameControls.Overrides);
        }

        [Fact]
        public void R6_DeleteOrTheWestButtonPutsTheSelectedCellBack()
        {
            var world = World.Start("Gameplay/ShowRadialMenu/0=<Keyboard>/k|<Keyboard>/e\n" +
                                    "Gameplay/ShowRadialMenu/1=<Gamepad>/buttonNorth|<Gamepad>/rightShoulder\n" +
                                    "Gameplay/OpenPauseMenu/0=<Keyboard>/p|<Keyboard>/escape\n",
                                    "tab Controls", "frames 2", "mode Keyboard Keyboard");
            // Delete resets the selected keyboard cell and West the selected pad cell, each only
            // for its own column.
            world.Do("select kb 0 Emote", "press <Keyboard>/delete", "select pad 0 Emote", "press <Gamepad>/buttonWest", "frames 31");
            Assert.Equal("Emote | E", world.Row("kb", "Emote"));
            Assert.Equal("Emote | R1~", world.Row("pad", "Emote"));

            // While listening, Delete is the new key.
            world.Do("click kb 0 Pause", "frames 1", "press <Keyboard>/delete", "frames 31");
            // During a listen, Delete is captured like any other key rather than resetting the
            // cell.
            Assert.Equal("Pause | Del*~", world.Row("kb", "Pause"));
        }

        [Fact]
        public void R7_ResetAllPutsBackOneDeviceClassAndStopsTheListen()
        {
            var world = World.Start("Gameplay/OpenPauseMenu/0=<Keyboard>/p|<Keyboard>/escape\n" +
                                    "Gameplay/OpenPauseMenu/1=<Gamepad>/select|<Gamepad>/start\n", "tab Controls", "frames 2");
            Keybind photo = Keybinds.All()[0];
            // The mod keybind is changed on both devices so the one-class reset can be seen.
            photo.Keyboard = "<Keyboard>/f9";
            photo.Gamepad = "<Gamepad>/buttonSouth";
            // Clicking Reset during a listen ends the listen at once and turns UI actions back on.
            world.Do("down <Mouse>/leftButton", "frames 1", "click kb 0 Emote", "frames 1", "click kb 0 Reset");
            Assert.True(Action("UI/Ready").enabled);
            world.Do("up <Mouse>/leftButton", "frames 1", "press <Keyboard>/k", "frames 1");

            // Keyboard Reset restores keyboard inputs only: F2 comes back, the gamepad value and
            // the pad change stay.
            Assert.Equal("<Keyboard>/f2", photo.Keyboard);
            Assert.Equal("<Gamepad>/buttonSouth", photo.Gamepad);
            Assert.Equal(new[] { "Gameplay/OpenPauseMenu/1" }, GameControls.Overrides.Keys);
            world.Do("click pad 0 Reset", "frames 1");
            // Pad Reset restores the mod's pad default and removes the last game change.
            Assert.Equal("<Gamepad>/rightStickPress", photo.Gamepad);
            Assert.Empty(GameControls.Overrides);
            Assert.Null(Action("Gameplay/OpenPauseMenu").bindings[1].overridePath);
        }
    }
}
