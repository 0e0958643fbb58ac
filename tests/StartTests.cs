/*
 * Checks that a saved change is on the single input asset and counted in the log after the first
 * frame.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace RebindControls.Tests
{
    public class StartTests
    {
        [Fact]
        public void R1_SavedChangeIsOnTheAssetAfterTheFirstFrame()
        {
            var world = World.Start("Gameplay/OpenPauseMenu/0=<Keyboard>/p|<Keyboard>/escape\n");
            string log = world.Do("frames 1");

            Assert.Contains("24 game controls, 1 changed", log);
            var asset = Resources.FindObjectsOfTypeAll<InputActionAsset>().Single();
            // The override path holds the new input from the saved line; the part after '|' is not
            // applied.
            Assert.Equal("<Keyboard>/p", asset.FindAction("Gameplay/OpenPauseMenu").bindings[0].overridePath);
        }
    }
}
