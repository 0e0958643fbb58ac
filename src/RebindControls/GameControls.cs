/*
 * Rebinds the game's own input actions. A fixed table of action names becomes rows of slots, one
 * per keyboard, mouse or gamepad button binding, and the chosen paths are written onto the loaded
 * input asset as binding overrides. Load fills Overrides and Defaults from the config file. Tick
 * runs repeatedly: it finds the asset, builds the rows once from the first asset with a Gameplay
 * map, and applies the overrides again whenever Version has moved on since that asset last got
 * them. Set, Reset and ResetAll edit Overrides, then bump Version, force the next scan and save.
 * Load has to run before the first Build for saved overrides to be checked and applied.
 */
using BepInEx;
using Il2CppInterop.Runtime.InteropTypes;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;
using BrigadeModMenu;

namespace RebindControls
{
    // The game's own controls. Overridden on its input asset through
    // InputAction.ApplyBindingOverride and kept in a file in the config folder.

    internal sealed class GameSlot
    {
        /// <summary>
        /// Map and Action are used together as the asset lookup name "Map/Action".
        /// </summary>
        public string Map;
        public string Action;
        public string Default;      // its path in the game's own input asset
        /// <summary>
        /// Counts every entry of action.bindings, composite headers included, so it can be passed
        /// straight to ApplyBindingOverride.
        /// </summary>
        public int Index;           // which binding on it that is
        public bool Pad;

        /// <summary>
        /// The lookup into Overrides and Defaults, and the text before '=' in the saved file; for
        /// example "Gameplay/Move/3" is the fourth entry in Move's binding list.
        /// </summary>
        public string Key => Map + "/" + Action + "/" + Index;

        // What it's set to now: the game's, or one of ours.
        public string Path => GameControls.Overrides.TryGetValue(Key, out string o) ? o : Default;
        /// <summary>
        /// An override stored with the default path counts as unchanged, so Apply clears the
        /// asset's override for it rather than writing one.
        /// </summary>
        public bool Changed => Path != Default;
    }

    /// <summary>
    /// One labelled line of the controls list; Keys holds keyboard and mouse slots and Buttons
    /// gamepad slots, each in the order Fill left them.
    /// </summary>
    internal sealed class GameRow
    {
        public string Map;
        public string Label;
        public readonly List<GameSlot> Keys = new List<GameSlot>();
        public readonly List<GameSlot> Buttons = new List<GameSlot>();

        // What it does with fixed keys. Shown as text, not a slot.
        public readonly List<string> FixedKeys = new List<string>();
        /// <summary>
        /// Besides the Def's own entries, Fill adds every non-button binding it meets here (sticks,
        /// whole d-pad, pointer), once each.
        /// </summary>
        public readonly List<string> FixedButtons = new List<string>();
    }

    internal static class GameControls
    {
        /// <summary>
        /// Bumped by each Build and each change; Tick compares it with Applied to know which assets
        /// need the overrides written again.
        /// </summary>
        internal static int Version { get; private set; }
        /// <summary>
        /// The last asset Tick found with a Gameplay map.
        /// </summary>
        internal static InputActionAsset Asset { get; private set; }

        // Map/Action/binding -> new path. Saved as path|default-when-set, so an
        // override whose binding the game has since changed is dropped: its saved
        // default won't match the game's current one any more.
        internal static readonly Dictionary<string, string> Overrides = new Dictionary<string, string>();
        internal static readonly List<GameRow> Rows = new List<GameRow>();
        /// <summary>
        /// The game's path recorded when each override was set or loaded; Build drops an override
        /// whose recorded path no longer matches, and Save writes it after the '|'.
        /// </summary>
        private static readonly Dictionary<string, string> Defaults = new Dictionary<string, string>();
        /// <summary>
        /// Keyed by the asset's native pointer, so each loaded instance is tracked separately, with
        /// the Version last applied to it.
        /// </summary>
        private static readonly Dictionary<IntPtr, int> Applied = new Dictionary<IntPtr, int>();

        /// <summary>
        /// Unscaled time before which Tick does nothing; Changed sets it to 0 to force a scan on
        /// the next call.
        /// </summary>
        private static float _nextScan;

        // The asset's maps.
        internal static readonly string[] Maps = { "Gameplay", "UI" };

        /// <summary>
        /// Any map other than "Gameplay" is titled "Menus".
        /// </summary>
        internal static string MapTitle(string map) => map == "Gameplay" ? "In Missions" : "Menus";

        internal static void Tick()
        {
            // Unscaled time keeps the two-second scan running while the game's time scale is 0.
            if (Time.unscaledTime < _nextScan) return;
            _nextScan = Time.unscaledTime + 2f;

            // Every loaded asset with a Gameplay map gets the overrides.
            foreach (var asset in Resources.FindObjectsOfTypeAll<InputActionAsset>())
            {
                if (asset == null || asset.FindActionMap("Gameplay", false) == null) continue;
                Asset = asset;
                // Rows come from the first matching asset only; other assets get the same slots
                // matched by map and action name in Apply.
                if (Rows.Count == 0) Build(asset);
                // Applied once per asset and per version of the overrides.
                if (!Applied.TryGetValue(asset.Pointer, out int v) || v != Version)
                {
                    Apply(asset);
                    Applied[asset.Pointer] = Version;
                }
            }
        }

        // One row of the Controls tab: which actions it is made of.
        private sealed class Def
        {
            /// <summary>
            /// Keys and Buttons are comma lists of action names, each optionally "#n" to take only
            /// the parts of the n-th composite; a null Buttons makes Build search the Keys list for
            /// pad bindings too, while "" means none.
            /// </summary>
            public readonly string Map, Label, Keys;
            public readonly string Buttons;     // the pad's own actions, where it has any
            public readonly string Order;       // how to sort a composite's parts
            public readonly string FixedKeys;   // it's bound, and it isn't yours to move
            public readonly string FixedButtons;
            public Def(string map, string label, string keys, string buttons = null, string order = null,
                       string fixedKeys = null, string fixedButtons = null)
            { Map = map; Label = label; Keys = keys; Buttons = buttons; Order = order;
              FixedKeys = fixedKeys; FixedButtons = fixedButtons; }
        }

        // The game's own action names.
        private static readonly Def[] Defs =
        {
            new Def("Gameplay", "Move",               keys: "Move#0",
                    buttons: "Move", order: "up,left,down,right"),
            new Def("Gameplay", "Move",               keys: "Move#1",
                    buttons: "AlternateMove", order: "up,left,down,right"),
            new Def("Gameplay", "Pause",               keys: "OpenPauseMenu"),
            new Def("Gameplay", "Quick Stats",         keys: "ShowStats"),
            new Def("Gameplay", "Show Tooltips",       keys: "ShowTooltips"),
            new Def("Gameplay", "Emote",               keys: "ShowRadialMenu"),
            new Def("Gameplay", "Ping",                keys: "SmartPing"),
            new Def("Gameplay", "Quick Chat",          keys: "QuickChat", order: "up,left,right,down"),
            new Def("Gameplay", "Close Quick Chat",    keys: "QuickChatCancel"),
            new Def("Gameplay", "Fast Forward",        keys: "FastForward", order: "modifier,binding"),
            new Def("UI",       "Select",    keys: "", buttons: "",
                    fixedKeys: "<Keyboard>/enter,<Keyboard>/space", fixedButtons: "<Gamepad>/buttonSouth"),
            new Def("UI",       "Back",      keys: "", buttons: "",
                    fixedKeys: "<Keyboard>/escape,<Mouse>/rightButton", fixedButtons: "<Gamepad>/buttonEast"),
            new Def("UI",       "Previous / Next Tab",          keys: "PreviousCategory,NextCategory"),
            new Def("UI",       "Previous / Next Sub-Tab",      keys: "PreviousSubCategory,NextSubCategory"),
            new Def("UI",       "Previous / Next Stats Page",   keys: "PreviousStatCategory,NextStatCategory"),
            new Def("UI",       "Ready",                        keys: "Ready"),
            new Def("UI",       "Invite",                       keys: "Invite"),
            new Def("UI",       "Matchmaking",                  keys: "MatchmakingPreferences"),
            new Def("UI",       "Lobby Code",                   keys: "LobbyCode"),
            new Def("UI",       "Refund Upgrade",               keys: "SingleUpgradeRefund"),
            new Def("UI",       "Prestige",                     keys: "Prestige"),
            new Def("UI",       "Show Lore",                    keys: "ToggleLoreDisplay"),
            new Def("UI",       "Report Player",                keys: "Report"),
            new Def("UI",       "Patch Notes",                  keys: "OpenPatchNotes"),
        };

        /// <summary>
        /// Turns each Def into a row, keeping it only if it has at least one slot or fixed input,
        /// then prunes saved overrides.
        /// </summary>
        private static void Build(InputActionAsset asset)
        {
            foreach (Def def in Defs)
            {
                var row = new GameRow { Map = def.Map, Label = def.Label };
                Fill(asset, def, def.Keys, false, row);
                // Same actions searched twice: once for keyboard/mouse bindings, once for gamepad
                // ones.
                Fill(asset, def, def.Buttons ?? def.Keys, true, row);
                if (def.FixedKeys != null) row.FixedKeys.AddRange(def.FixedKeys.Split(','));
                if (def.FixedButtons != null) row.FixedButtons.AddRange(def.FixedButtons.Split(','));
                if (row.Keys.Count + row.Buttons.Count + row.FixedKeys.Count + row.FixedButtons.Count > 0)
                    Rows.Add(row);
            }
            // Drop an override whose binding isn't there any more, or whose binding
            // the game has changed since it was saved.
            foreach (string key in new List<string>(Overrides.Keys))
            {
                GameSlot slot = Find(key);
                // A key with no slot is dropped; one with a slot is dropped only when a default
                // was recorded and differs, so a line saved without "|default" is kept.
                if (slot == null || Defaults.TryGetValue(key, out string savedDefault) && savedDefault != slot.Default)
                    Overrides.Remove(key);
            }
            // Every asset already marked in Applied now has a stale Version and gets the pruned
            // set on its next Tick.
            Version++;
            RebindControlsMod.Log.Msg($"{Rows.Count} game controls, {Overrides.Count} changed");
        }

        /// <summary>
        /// Adds to the row one slot per button binding of each named action on the chosen device
        /// side.
        /// </summary>
        private static void Fill(InputActionAsset asset, Def def, string sources, bool pad, GameRow row)
        {
            if (string.IsNullOrEmpty(sources)) return;
            foreach (string source in sources.Split(','))
            {
                // "Move#1": only the parts of the action's second composite.
                string name = source; int which = -1;
                int hash = source.IndexOf('#');
                // "Move#1" gives name "Move" and which 1; without '#', which stays -1 and every
                // binding is taken.
                if (hash >= 0) { name = source.Substring(0, hash); which = int.Parse(source.Substring(hash + 1)); }

                InputAction action = asset.FindAction(def.Map + "/" + name, false);
                if (action == null) continue;

                // Collected first and sorted by the part's name, as def.Order gives it.
                var found = new List<(GameSlot Slot, string Part)>();
                ReadOnlyArray<InputBinding> bindings = action.bindings;
                // Starts at -1 so the first composite header makes it 0; parts that follow belong
                // to that composite until the next header.
                int composite = -1;
                for (int i = 0; i < bindings.Count; i++)
                {
                    InputBinding binding = bindings[i];
                    // A composite header has no device path of its own, so it never becomes a
                    // slot.
                    if (binding.isComposite) { composite++; continue; }

                    bool partOfComposite = binding.isPartOfComposite;
                    string path = binding.path ?? "";
                    bool isPad = path.StartsWith("<Gamepad>/");
                    bool keyOrMouse = path.StartsWith("<Keyboard>/") || path.StartsWith("<Mouse>/");
                    // The pad pass keeps only "<Gamepad>/" paths, the key pass only "<Keyboard>/"
                    // and "<Mouse>/" ones.
                    if (pad ? !isPad : !keyOrMouse) continue;
                    // With a '#' index, plain bindings and parts of any other composite are
                    // skipped.
                    if (which >= 0 && (!partOfComposite || composite != which)) continue;
                    // Non-button inputs can't be rebound here, so they are listed as fixed text
                    // instead, without repeats.
                    if (!IsButton(path))
                    {
                        List<string> fixedList = pad ? row.FixedButtons : row.FixedKeys;
                        if (!fixedList.Contains(path)) fixedList.Add(path);
                        continue;
                    }

                    // The part name is lowercased to match Order (e.g. "Up" → "up"); a binding
                    // outside a composite gets "" and so ranks last.
                    found.Add((new GameSlot { Map = def.Map, Action = name, Index = i, Default = path, Pad = pad },
                               partOfComposite ? (binding.name ?? "").ToLowerInvariant() : ""));
                }

                // With Order "up,left,down,right", parts found as up, down, left, right rank 0, 2,
                // 1, 3 and come out up, left, down, right.
                if (def.Order != null)
                {
                    var order = new List<string>(def.Order.Split(','));
                    found.Sort((a, b) => Rank(order, a.Part).CompareTo(Rank(order, b.Part)));
                }
                foreach (var (slot, _) in found)
                    (pad ? row.Buttons : row.Keys).Add(slot);
            }
        }

        // Where a binding's own part comes in the order — or last,
        // for a part that isn't in it.
        private static int Rank(List<string> order, string part)
        {
            int i = order.IndexOf(part);
            // A part not in the list, such as "" for a plain binding, ranks order.Count, after
            // every named part.
            return i >= 0 ? i : order.Count;
        }

        // Write every override into the asset, only onto bindings that are
        // still what they were when the slot was read.
        private static void Apply(InputActionAsset asset)
        {
            foreach (GameSlot slot in AllSlots())
            {
                InputAction action = asset.FindAction(slot.Map + "/" + slot.Action, false);
                if (action == null) continue;
                ReadOnlyArray<InputBinding> bindings = action.bindings;
                // Skipped when the binding at Index is gone or its path differs from Default, so
                // an override never lands on a binding the asset has moved or changed.
                if (slot.Index >= bindings.Count || bindings[slot.Index].path != slot.Default) continue;

                // An unchanged slot still has any existing override removed, so a reset goes back
                // to the game's path in the asset.
                if (slot.Changed)
                    action.ApplyBindingOverride(slot.Index, slot.Path);
                else if (!string.IsNullOrEmpty(bindings[slot.Index].overridePath))
                    action.RemoveBindingOverride(slot.Index);
            }
        }

        /// <summary>
        /// Per row, key slots come before button slots.
        /// </summary>
        internal static IEnumerable<GameSlot> AllSlots()
        {
            foreach (GameRow row in Rows)
            {
                foreach (GameSlot s in row.Keys) yield return s;
                foreach (GameSlot s in row.Buttons) yield return s;
            }
        }

        private static GameSlot Find(string key)
        {
            // Linear scan over every slot; the first one whose Key matches is returned.
            foreach (GameSlot slot in AllSlots())
                if (slot.Key == key) return slot;
            return null;
        }

        // A single button or key — not a stick, a whole d-pad, a pointer,
        // the scroll wheel or a {usage}.
        private static bool IsButton(string path)
        {
            // "<Gamepad>/dpad/up" gives "dpad/up", which counts as a button, while
            // "<Gamepad>/dpad" doesn't; a path without '/' is checked whole.
            string part = path.Substring(path.IndexOf('/') + 1);
            if (part.Length == 0 || part == "leftStick" || part == "rightStick"
                || part == "dpad" || part == "position" || part == "scroll" || part == "delta") return false;
            return !part.StartsWith("{");
        }

        // ---- actions ----------------------------------------------------------

        internal static void Set(GameSlot slot, string path)
        {
            // Setting the current path again changes nothing and writes no file.
            if (path == slot.Path) return;
            SetRaw(slot, path);
            Changed();
        }

        internal static void Reset(GameSlot slot)
        {
            if (!slot.Changed) return;
            Set(slot, slot.Default);
        }

        /// <summary>
        /// Clears only the gamepad side or only the keyboard/mouse side; Changed runs even when
        /// nothing was removed.
        /// </summary>
        internal static void ResetAll(bool pad)
        {
            foreach (GameSlot slot in AllSlots())
                if (slot.Pad == pad) Overrides.Remove(slot.Key);
            Changed();
        }

        private static void SetRaw(GameSlot slot, string path)
        {
            // Going back to the default deletes the entry instead of storing it; any other path
            // also records the default it replaces.
            if (path == slot.Default) Overrides.Remove(slot.Key);
            else { Overrides[slot.Key] = path; Defaults[slot.Key] = slot.Default; }
        }

        private static void Changed()
        {
            // The bump alone is not enough, as Tick would otherwise wait out the rest of its two
            // seconds.
            Version++;
            _nextScan = 0f;   // -> the next Tick applies it
            Save();
        }

        // ---- file -------------------------------------------------------------

        private static string FilePath => Path.Combine(Paths.ConfigPath, "RebindControls.txt");

        /// <summary>
        /// Each line is "key=path|default"; lines that start with '#', have no '=' or start with
        /// '=' are skipped.
        /// </summary>
        internal static void Load()
        {
            try
            {
                if (!File.Exists(FilePath)) return;
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    int eq = line.IndexOf('=');
                    if (eq <= 0 || line.StartsWith("#")) continue;
                    // Text after a second '|' is ignored.
                    string[] parts = line.Substring(eq + 1).Split('|');
                    string key = line.Substring(0, eq).Trim();
                    Overrides[key] = parts[0].Trim();
                    if (parts.Length > 1) Defaults[key] = parts[1].Trim();
                }
            }
            catch (Exception ex) { RebindControlsMod.Log.Warning($"reading {FilePath}: {ex.Message}"); }
        }

        /// <summary>
        /// Rewrites the whole file from Overrides, under a header line; an override with no
        /// recorded default is written without "|".
        /// </summary>
        private static void Save()
        {
            try
            {
                var lines = new List<string>
                    { "# The game's controls changed in Options → Controls: Map/Action/binding=new input|the game's input" };
                foreach ((string key, string path) in Overrides)
                    lines.Add(key + "=" + path + (Defaults.TryGetValue(key, out string d) ? "|" + d : ""));
                File.WriteAllLines(FilePath, lines);
            }
            catch (Exception ex) { RebindControlsMod.Log.Warning($"saving {FilePath}: {ex.Message}"); }
        }
    }
}
