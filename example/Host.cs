/*
 * Runs the RebindControls mod without a player, driven by text commands. Start builds the game's
 * Options screen, registers two example keybinds and creates the mod from its DLL. Run then splits
 * each command line and sends it to a handler. Input commands do not act at once: they queue into
 * _pending, and Frames applies that queue at the start of each simulated frame before calling the
 * mod's OnUpdate, so the effect of down, up or mouse shows only after frames or wait. The mod's
 * lists are found through Columns, Content, Rows and Cells by GameObject name, and Start must run
 * before any frame, since Frames calls the mod that Start creates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BrigadeModMenu;
using MelonLoader;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Does what MelonLoader, the engine and the player do around the mod: loads it, runs frames of
    /// 1/60 s, delivers input at the start of a frame, clicks, selects and reads the page back.
    /// </summary>
    public sealed class Host
    {
        /// <summary>
        /// Maps the short column word used in commands to the name of its layout panel; Content
        /// starts from that panel to reach the list's rows.
        /// </summary>
        private static readonly Dictionary<string, string> Columns = new Dictionary<string, string>
        {
            { "kb", "KeyboardLayout_Panel" }, { "pad", "ControllerLayout_Panel" }, { "ps5", "PS5ControllerLayout_Panel" },
        };

        private readonly TextWriter _out;
        /// <summary>
        /// Input waiting for the next frame. Frames runs every entry in order and then clears the
        /// list, so input queued between frames all lands together in one frame.
        /// </summary>
        private readonly List<Action> _pending = new List<Action>();
        // Which row a label was last seen on, so that a row still answers to it during a countdown.
        private readonly Dictionary<string, string> _rowOfLabel = new Dictionary<string, string>();
        /// <summary>
        /// Null until Start has run; Frames calls OnUpdate on it, so any frames, wait or press
        /// command before Start throws.
        /// </summary>
        private MelonMod _mod;

        public Host(TextWriter output) { _out = output; }

        /// <summary>
        /// Loads the game with Options open on its Video tab, lets another mod add its keybinds, and
        /// loads RebindControls.dll: its MelonInfo names the mod's type.
        /// </summary>
        public void Start()
        {
            // Devices are added only when there is no keyboard yet, so a second Host in the same
            // process reuses the devices already added.
            if (Keyboard.current == null)
            {
                InputSystem.AddDevice<Keyboard>();
                InputSystem.AddDevice<Mouse>();
                InputSystem.AddDevice<Gamepad>();
            }
            Game.Load("Video");
            // Both keybinds are registered before the mod is created, so they are already in
            // Keybinds when its OnInitializeMelon runs; the second one has no gamepad default and
            // is marked KeyboardOnly.
            Keybinds.Add(new Keybind { ModId = "ExampleMod", ModName = "Example Mod", Id = "photo", Label = () => "Photo Mode",
                                       DefaultKeyboard = "<Keyboard>/f2", DefaultGamepad = "<Gamepad>/rightStickPress" });
            Keybinds.Add(new Keybind { ModId = "ExampleMod", ModName = "Example Mod", Id = "hud", Label = () => "Hide HUD",
                                       DefaultKeyboard = "<Keyboard>/h", KeyboardOnly = true });
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "RebindControls.dll"));
            // The mod's type comes from the DLL's MelonInfo attribute; if the DLL has none,
            // GetCustomAttribute gives null and this line throws.
            _mod = (MelonMod)Activator.CreateInstance(assembly.GetCustomAttribute<MelonInfoAttribute>().SystemType);
            _mod.OnInitializeMelon();
        }

        public void Run(string line)
        {
            // RemoveEmptyEntries folds repeated spaces, so "tab   Controls" reads as two words,
            // and a blank line does nothing.
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            // Everything after the command word, joined again with single spaces, so a multi-word
            // label or tab name can be passed whole.
            string rest = string.Join(" ", w.Skip(1));
            // Bad input ends in a "can't read" message rather than an exception: a missing word
            // gives IndexOutOfRangeException, a bad number FormatException, and a bad mode name, a
            // bad nav direction or a negative cell index an ArgumentException, because
            // ArgumentOutOfRangeException derives from it.
            try
            {
                switch (w[0])
                {
                    case "frames": Frames(int.Parse(w[1])); break;
                    // Seconds become frames at 60 per second, rounded: "wait 1.25" gives 75 frames
                    // and "wait 0.01" gives 0.6, which rounds to 1.
                    case "wait": Frames((int)Math.Round(float.Parse(w[1], CultureInfo.InvariantCulture) * 60f)); break;
                    case "tab": Tab(rest); break;
                    case "down": Button(w[1], true); break;
                    case "up": Button(w[1], false); break;
                    // The down lands in the one frame run here; the up is only queued, so it lands
                    // at the start of the next frame that runs, and the button reads pressed
                    // during exactly one OnUpdate.
                    case "press": Button(w[1], true); Frames(1); Button(w[1], false); break;
                    case "mouse": Pointer(Number(w[1]), Number(w[2]), w.Length > 3 ? Number(w[3]) : 0f); break;
                    case "mode": Mode(w); break;
                    case "click":
                    // Word 1 is the column (kb, pad or ps5), word 2 the cell index, and the rest
                    // is the row's label, which may contain spaces; select only selects the cell,
                    // click also presses it.
                    case "select": Cell(w[0] == "click", w[1], int.Parse(w[2]), string.Join(" ", w.Skip(3))); break;
                    case "nav": Nav(w[1]); break;
                    // Does nothing when the registry has no OpenEditor handler set.
                    case "open": Keybinds.OpenEditor?.Invoke(rest); break;
                    case "show": Show(w[1]); break;
                    case "file": File(); break;
                    case "asset": Asset(); break;
                    default: _out.WriteLine("unknown command: " + w[0]); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                _out.WriteLine("can't read: " + line);
            }
        }

        /// <summary>
        /// The invariant culture makes "0.5" parse the same whatever the machine's locale.
        /// </summary>
        private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>Each frame: Time advances, the input that came in lands, then the mod's OnUpdate.</summary>
        public void Frames(int count)
        {
            // The order inside each frame is fixed: the clock moves first, then queued input
            // lands, then the mod updates, so the mod sees the new input together with the new
            // time. After 60 frames unscaledTime has grown by one second, give or take float
            // rounding.
            for (int i = 0; i < count; i++)
            {
                Time.frameCount++;
                Time.unscaledTime += 1f / 60f;
                foreach (Action input in _pending) input();
                _pending.Clear();
                _mod.OnUpdate();
                // The wheel is cleared after the update, so one mouse command scrolls for a single
                // frame only.
                Mouse.current.scroll.value = Vector2.zero;
            }
        }

        private void Button(string path, bool down)
        {
            // The control is found when the command is read, but its state changes only when the
            // next frame runs. A path that names no control, or names a control that is not a
            // button, such as a stick, gives the message instead.
            if (InputSystem.FindControl(path) is ButtonControl button) _pending.Add(() => button.isPressed = down);
            else _out.WriteLine("unknown control: " + path);
        }

        // The pointer moves; a wheel step goes to the list under it, as the EventSystem hands it on.
        private void Pointer(float x, float y, float wheel)
        {
            // Position and wheel are set at the start of the next frame, like the other input.
            // With a wheel value, the step also goes to the first ScrollRect whose viewport
            // contains the point, tested with a null camera, that is in plain screen coordinates.
            _pending.Add(() =>
            {
                Mouse.current.position.value = new Vector2(x, y);
                Mouse.current.scroll.value = new Vector2(0f, wheel);
                if (wheel == 0f) return;
                ScrollRect under = UnityEngine.Object.FindObjectsOfType<ScrollRect>()
                    .FirstOrDefault(s => RectTransformUtility.RectangleContainsScreenPoint(s.viewport, new Vector2(x, y), null));
                under?.OnScroll(new Vector2(0f, wheel));
            });
        }

        private void Mode(string[] w)
        {
            UINavigator navigator = SingletonPersistent<UINavigator>.Instance;
            // Names are matched without regard to case, so "mode navigation" works; an unknown
            // name throws ArgumentException, which Run reports.
            navigator.CurrentNavigationMode = Enum.Parse<NavigationMode>(w[1], true);
            if (w.Length > 2) navigator.CurrentInputDeviceType = Enum.Parse<InputDeviceType>(w[2], true);
        }

        private void Tab(string name)
        {
            // The first sub-panel whose name contains the given text wins, so "Cont" opens
            // Controls_Panel.
            var sub = UnityEngine.Object.FindObjectsOfType<SettingsPanel>().SelectMany(s => s.subPanels)
                .FirstOrDefault(s => s.Panel.name.Contains(name));
            if (sub == null) { _out.WriteLine("no tab " + name); return; }
            // The tab button is selected before its click runs, as a player's click would leave
            // it.
            EventSystem.current.SetSelectedGameObject(sub.Button);
            sub.Button.GetComponent<Button>().onClick.Invoke();
        }

        // A click selects the cell, then presses it.
        private void Cell(bool click, string column, int index, string label)
        {
            // An exact label match comes first. Failing that, the row name last recorded for this
            // label is used, which finds a row whose label now shows a countdown. The first search
            // has already walked every row through Rows, so _rowOfLabel is up to date before the
            // second search reads it.
            Transform row = Rows(column).FirstOrDefault(r => Label(r) == label)
                         ?? Rows(column).FirstOrDefault(r => _rowOfLabel.TryGetValue(column + "|" + label, out string n) && r.name == n);
            List<Transform> cells = row == null ? null : Cells(row);
            // Also reached when no row matches; the index counts only the row's non-label cells,
            // as Cells returns them.
            if (cells == null || index >= cells.Count) { _out.WriteLine($"no cell {index} in the {column} row {label}"); return; }
            EventSystem.current.SetSelectedGameObject(cells[index].gameObject);
            // A cell without a Button is selected but not pressed.
            if (click) cells[index].GetComponent<Button>()?.onClick.Invoke();
        }

        private void Nav(string direction)
        {
            Selectable at = EventSystem.current.currentSelectedGameObject?.GetComponent<Selectable>();
            if (at == null) { _out.WriteLine("nothing selected"); return; }
            Navigation nav = at.navigation;
            // Follows the selected element's own navigation links; any word other than the four
            // directions throws, and Run reports it.
            Selectable next = direction switch
            {
                "up" => nav.selectOnUp, "down" => nav.selectOnDown, "left" => nav.selectOnLeft, "right" => nav.selectOnRight,
                _ => throw new ArgumentException(direction),
            };
            // With no neighbour in that direction the selection stays where it is.
            if (next != null) EventSystem.current.SetSelectedGameObject(next.gameObject);
        }

        private void Show(string column)
        {
            Transform content = Content(column);
            if (content == null) { _out.WriteLine("no list in column " + column); return; }
            foreach (Transform row in Rows(column))
            {
                // A row with no cells, such as a header, prints its label alone; others print
                // "label | cells", for example "Emote | E~" for a row whose one cell shows a lit
                // E.
                string cells = string.Join(" ", Cells(row).Select(Describe));
                _out.WriteLine(cells.Length == 0 ? Label(row) : Label(row) + " | " + cells);
            }
            // The scroll position is the list content's anchored y, which grows as the list
            // scrolls down.
            _out.WriteLine($"selected: {Selected()}; scroll {content.GetComponent<RectTransform>().anchoredPosition.y}");
        }

        private void File()
        {
            // Prints the saved bindings file from the config folder, without its trailing line
            // breaks.
            string path = Path.Combine(Paths.ConfigPath, "RebindControls.txt");
            _out.WriteLine(System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path).TrimEnd() : "no RebindControls.txt");
        }

        private void Asset()
        {
            // Prints only bindings that carry an override, as map/action/index, then the asset's
            // path and the override. The index counts composite heads and their parts, so Move's
            // first keyboard composite takes indices 0 to 4 and its stick binding is index 10.
            foreach (InputActionAsset asset in Resources.FindObjectsOfTypeAll<InputActionAsset>())
                foreach (InputActionMap map in asset.actionMaps)
                    foreach (InputAction action in map.actions)
                        for (int i = 0; i < action.bindings.Count; i++)
                            if (action.bindings[i].overridePath != null)
                                _out.WriteLine($"{map.name}/{action.name}/{i} {action.bindings[i].path} -> {action.bindings[i].overridePath}");
        }

        /// <summary>
        /// Gives null when the column word is unknown or any level of Layout, List, Viewport and
        /// Content is missing; Rows then yields nothing.
        /// </summary>
        private static Transform Content(string column) =>
            Columns.TryGetValue(column, out string layout)
                ? Resources.FindObjectsOfTypeAll<RectTransform>().FirstOrDefault(t => t.name == layout)
                    ?.Find("RebindControls_List")?.Find("Viewport")?.Find("Content")
                : null;

        private IEnumerable<Transform> Rows(string column)
        {
            Transform content = Content(column);
            // Rows is built lazily, and each row is recorded in _rowOfLabel only when the caller
            // reaches it, so a search that stops early records only the rows it has passed.
            for (int i = 0; content != null && i < content.childCount; i++)
            {
                Transform row = content.GetChild(i);
                // A label starting with "Press " is the countdown text and is not recorded, so the
                // label the row had before listening stays mapped to that row.
                if (Label(row) is string label && !label.StartsWith("Press ")) _rowOfLabel[column + "|" + label] = row.name;
                yield return row;
            }
        }

        // The row's label: its text (the countdown while listening), or Reset for the Reset All row.
        private static string Label(Transform row) =>
            row.Find("Label")?.GetComponent<TMP_Text>().text.Replace("\n", " / ") ?? (row.Find("ResetAll") != null ? "Reset" : "");

        /// <summary>
        /// Every child except Label, in sibling order; cell indices in commands and in Selected
        /// count among these.
        /// </summary>
        private static List<Transform> Cells(Transform row)
        {
            var cells = new List<Transform>();
            for (int i = 0; i < row.childCount; i++)
                if (row.GetChild(i).name != "Label") cells.Add(row.GetChild(i));
            return cells;
        }

        // A cell's sprite or word, then * changed, ! red, (fixed), ~ lit.
        private static string Describe(Transform cell)
        {
            Transform icon = cell.Find("Icon");
            // A Word child's text wins over the icon sprite's name.
            string text = icon.Find("Word")?.GetComponent<TMP_Text>().text ?? icon.GetComponent<Image>().sprite.name;
            if (cell.Find("Changed") != null) text += "*";
            if (cell.Find("Conflict") != null) text += "!";
            if (cell.name == "Fixed") text += "(fixed)";
            // The glow counts as lit only when its alpha is above 0.01.
            if (cell.Find("Glow").GetComponent<Image>().color.a > 0.01f) text += "~";
            return text;
        }

        private string Selected()
        {
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            if (selected == null) return "none";
            // All three columns are searched, the hidden PS5 one included, and walking them also
            // refreshes _rowOfLabel.
            foreach (string column in Columns.Keys)
                foreach (Transform row in Rows(column))
                {
                    int index = Cells(row).FindIndex(c => c.gameObject == selected);
                    if (index >= 0) return $"{column} {index} {Label(row)}";
                }
            // Anything outside the lists, such as a tab button, is reported by its GameObject
            // name.
            return selected.name;
        }
    }
}
