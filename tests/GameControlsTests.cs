/*
 * Tests how the game's control rows are built from the action definitions and how saved changes
 * reach the input assets. They also cover how the saved text is read, rewritten and guarded
 * against read errors. Each test gives World the saved text, starts the host and runs frames
 * through Do, then checks the rows, the binding override paths or the file on disk. Changes are
 * keyed as Map/Action/binding index, so assets in other maps are never touched.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace RebindControls.Tests
{
    public class GameControlsTests
    {
        /// <summary>
        /// Returns the override path of one binding, which is null while the binding keeps its
        /// default.
        /// </summary>
        private static string Override(InputActionAsset asset, string action, int index) =>
            asset.FindAction(action).bindings[index].overridePath;

        [Fact]
        public void R2_RowsFollowDefsAndChangesGoOnEveryGameplayAsset()
        {
            // Each saved line reads Map/Action/binding=new input|the game's input; the test
            // expects the ShowStats line to stay off the asset and out of the change count.
            var world = new World("Gameplay/OpenPauseMenu/0=<Keyboard>/p|<Keyboard>/escape\n" +
                                  "Gameplay/ShowStats/0=<Keyboard>/g|<Keyboard>/capsLock\n");
            // A second gameplay asset that exists before start, to show the change goes on every
            // gameplay asset and not only the game's own.
            InputActionAsset other = Game.BuildInputAsset();
            // The same action name under a UI map, whose binding must stay untouched because
            // changes match the map as well as the action.
            var menus = new InputActionAsset();
            menus.AddActionMap("UI").AddAction("OpenPauseMenu").AddBinding("<Keyboard>/escape");
            world.Host.Start();
            InputActionAsset game = Resources.FindObjectsOfTypeAll<InputActionAsset>().Last();

            // The summary is logged on the first frame and counts every row but only the changes
            // that were applied.
            Assert.Contains("24 game controls, 1 changed", world.Do("frames 1"));
            Assert.Equal(new[] { "Move", "Move", "Pause", "Quick Stats", "Show Tooltips", "Emote", "Ping", "Quick Chat",
                                 "Close Quick Chat", "Fast Forward", "Select", "Back", "Previous / Next Tab",
                                 "Previous / Next Sub-Tab", "Previous / Next Stats Page", "Ready", "Invite", "Matchmaking",
                                 "Lobby Code", "Refund Upgrade", "Prestige", "Show Lore", "Report Player", "Patch Notes" },
                         GameControls.Rows.Select(r => r.Label));
            Assert.Equal("<Keyboard>/p", Override(other, "Gameplay/OpenPauseMenu", 0));
            Assert.Equal("<Keyboard>/p", Override(game, "Gameplay/OpenPauseMenu", 0));
            Assert.Null(Override(game, "Gameplay/ShowStats", 0));
            Assert.Null(menus.FindAction("UI/OpenPauseMenu").bindings[0].overridePath);
            // Rows[10] is Select, the eleventh label; both of its keys are fixed, so it has no
            // rebindable keys or buttons.
            GameRow select = GameControls.Rows[10];
            Assert.Empty(select.Keys.Concat(select.Buttons));
            Assert.Equal(new[] { "<Keyboard>/enter", "<Keyboard>/space" }, select.FixedKeys);
        }

        [Fact]
        public void Fill_TakesTheNamedCompositeInDefsOrderAndFixesWholeControls()
        {
            // Null saved text starts the game with no changes.
            World.Start(null, "frames 1");
            GameRow move = GameControls.Rows[0], arrows = GameControls.Rows[1];

            // Parts follow the order the definitions name them, so indices come out 1, 3, 2, 4 and
            // not in ascending order; the composite entries themselves, such as 0 and 5, hold no
            // key.
            Assert.Equal(new[] { 1, 3, 2, 4 }, move.Keys.Select(s => s.Index));
            Assert.Equal(new[] { "<Keyboard>/w", "<Keyboard>/a", "<Keyboard>/s", "<Keyboard>/d" }, move.Keys.Select(s => s.Default));
            Assert.Equal(new[] { 6, 8, 7, 9 }, arrows.Keys.Select(s => s.Index));
            // The whole stick or dpad stays one fixed control and is not split into parts.
            Assert.Equal(new[] { "<Gamepad>/leftStick" }, move.FixedButtons);
            Assert.Equal(new[] { "<Gamepad>/dpad" }, arrows.FixedButtons);
            GameRow chat = GameControls.Rows.Single(r => r.Label == "Quick Chat");
            // Substring(11) drops the 11 characters of "<Keyboard>/", leaving the digit keys 1 to
            // 4.
            Assert.Equal(new[] { "1", "2", "3", "4" }, chat.Keys.Select(s => s.Default.Substring(11)));
            // Substring(15) drops "<Gamepad>/dpad/", so these buttons are the four dpad
            // directions.
            Assert.Equal(new[] { "up", "left", "right", "down" }, chat.Buttons.Select(s => s.Default.Substring(15)));
            GameRow fast = GameControls.Rows.Single(r => r.Label == "Fast Forward");
            Assert.Equal(new[] { "<Keyboard>/leftShift", "<Keyboard>/f" }, fast.Keys.Select(s => s.Default));
            Assert.Equal(new[] { "<Gamepad>/rightTrigger" }, fast.Buttons.Select(s => s.Default));
            // Invite's only pad input is a usage path in braces, which is kept fixed and gives no
            // rebindable button.
            GameRow invite = GameControls.Rows.Single(r => r.Label == "Invite");
            Assert.Empty(invite.Buttons);
            Assert.Equal(new[] { "<Gamepad>/{Menu}" }, invite.FixedButtons);
        }

        [Fact]
        public void Build_LeavesOutRowsWithoutActionsAndPrunesChangesThatNoLongerFit()
        {
            // The ShowStats line names an action that the asset below lacks.
            var world = new World("Gameplay/OpenPauseMenu/0=<Keyboard>/p\n" +
                                  "Gameplay/OpenPauseMenu/1=<Gamepad>/select|<Gamepad>/start\n" +
                                  "Gameplay/ShowStats/0=<Keyboard>/g|<Keyboard>/tab\n");
            // Built before start, this asset's Gameplay map holds only OpenPauseMenu, so every
            // other action-backed row is dropped and only Pause, Select and Back remain.
            var early = new InputActionAsset();
            InputAction pause = early.AddActionMap("Gameplay").AddAction("OpenPauseMenu");
            pause.AddBinding("<Keyboard>/backspace");
            pause.AddBinding("<Gamepad>/start");
            world.Host.Start();
            world.Do("frames 1");

            Assert.Equal(new[] { "Pause", "Select", "Back" }, GameControls.Rows.Select(r => r.Label));
            // The ShowStats change is pruned because no action fits it, while both OpenPauseMenu
            // bindings exist at indices 0 and 1 and are kept.
            Assert.Equal(new[] { "Gameplay/OpenPauseMenu/0", "Gameplay/OpenPauseMenu/1" }, GameControls.Overrides.Keys.OrderBy(k => k));
            Assert.Equal("<Keyboard>/p", Override(early, "Gameplay/OpenPauseMenu", 0));
        }

        [Fact]
        public void R3_EveryChangeRewritesTheFile()
        {
            // The first argument is the saved text; its own "# mine" line is not carried into the
            // rewrite.
            var world = World.Start("# mine\nGameplay/OpenPauseMenu/0=<Keyboard>/p|<Keyboard>/escape\nGameplay/ShowStats/0=<Keyboard>/g\n",
                                    "tab Controls", "frames 2");
            // Clicking Emote's keyboard cell and pressing K records ShowRadialMenu/0 with E as the
            // game's input.
            world.Do("click kb 0 Emote", "frames 1", "press <Keyboard>/k", "frames 1");

            // The rewrite starts with a fixed header and keeps the earlier changes in order, with
            // the new one appended.
            Assert.Equal(new[] { "# The game's controls changed in Options → Controls: Map/Action/binding=new input|the game's input",
                                 "Gameplay/OpenPauseMenu/0=<Keyboard>/p|<Keyboard>/escape",
                                 "Gameplay/ShowStats/0=<Keyboard>/g",
                                 "Gameplay/ShowRadialMenu/0=<Keyboard>/k|<Keyboard>/e" },
                         File.ReadAllLines(World.SavedPath));
        }

        [Fact]
        public void Load_SkipsCommentsAndBadLinesAndTakesTheLaterLine()
        {
            // The comment line, the line with no '=' and the line with an empty key are skipped,
            // and the last line repeats a key with spaces around it.
            new World("#Gameplay/ShowStats/0=<Keyboard>/g|<Keyboard>/tab\nno equals sign\n=<Keyboard>/j\n" +
                      "Gameplay/OpenPauseMenu/0=<Keyboard>/p|<Keyboard>/escape\n Gameplay/OpenPauseMenu/0 = <Keyboard>/o \n");
            // Load reads the saved text by itself, with no host started.
            GameControls.Load();

            // Only one entry survives: the later, trimmed line replaces the earlier one for the
            // same key, and its missing '|' part is allowed.
            Assert.Equal("Gameplay/OpenPauseMenu/0=<Keyboard>/o", string.Join(";", GameControls.Overrides.Select(o => o.Key + "=" + o.Value)));
        }

        [Fact]
        public void Load_LogsAReadErrorInsteadOfThrowing()
        {
            var world = World.Start("Gameplay/OpenPauseMenu/0=<Keyboard>/p|<Keyboard>/escape\n");
            // Holding the file open with FileShare.None makes the read fail, and Load must log a
            // warning that names the path rather than throw.
            using (new FileStream(World.SavedPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                GameControls.Load();

            Assert.Contains("[Warning] reading " + World.SavedPath, world.Output);
        }
    }
}
