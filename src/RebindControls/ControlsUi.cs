using System;
using System.Collections.Generic;
using System.Reflection;
using BrigadeModMenu;
using HarmonyLib;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace RebindControls {

  // THE CONTROLS PAGE.
  //
  // The game's Controls sub-panel has a layout panel per device (keyboard, controller,
  // PlayStation 5). Under each, the game's own prompt list is hidden and a scrollable list takes
  // its place: the game's rebindable rows under a header per map, then every mod keybind under
  // its mod's name, then a Reset All button. Clicking a cell starts a capture; Delete / Backspace
  // (or X / Square on a pad) puts a changed binding back to its default.
  internal static class ControlsUi {
    private static readonly List<Screen> Screens = [];
    private static float _nextScan;

    // Set when our Options row is opened: which section to put at the top (null = scroll to nothing).
    internal static string FocusSection;

    private enum Kind { Header, Note, Control, ResetAll }

    // Changes of OUR OWN list under the game's tables. Conflict marks depend on the mod keys too.
    private static int _modVersion;

    /// <summary>
    /// If the Controls tab cannot be opened, the section request is dropped, so a later, unrelated
    /// opening does not jump to it.
    /// </summary>
    internal static void Init() {
      // Options' [More] row can take us straight to our section: bring the tab up and let the
      // next scan build it.
      Keybinds.OpenEditor = section => { FocusSection = section; if (!Menu.OpenTab("Controls")) FocusSection = null; };
    }

    // Once a second, look for Controls sub-panels without a list; every frame, update the lists.
    internal static void Tick() {
      // Unscaled time keeps the scan and the timers below running while the game is paused.
      if (Time.unscaledTime >= _nextScan) {
        _nextScan = Time.unscaledTime + 1f;
        Screens.RemoveAll(s => s.Dead);
        foreach (var settings in UnityEngine.Object.FindObjectsOfType<SettingsPanel>()) {
          var subPanels = settings.subPanels;
          for (int i = 0; subPanels != null && i < subPanels.Count; i++) {
            var sub = subPanels[i];
            if (sub?.Panel == null || !sub.Panel.name.Contains("Controls")) continue;
            var panel = sub.Panel.transform;
            // Is compares native pointers, so two managed wrappers of the same panel still match.
            if (Screens.Exists(s => s.Is(panel))) continue;
            try {
              Screens.Add(new Screen(panel, sub.Button?.GetComponent<Button>()));
            } catch (Exception e) {
              RebindControlsMod.Log.Error($"couldn't build the Controls list: {e}");
              // A failed panel stays in the list as broken, so the once-a-second scan finds it and
              // does not try to build it again.
              Screens.Add(Screen.Failed(panel));
            }
          }
        }
      }
      foreach (var screen in Screens) {
        if (screen.Dead || screen.Broken) continue;
        // One screen's failure is logged and does not stop the other screens from updating. It can
        // log again every frame.
        try { screen.Update(); }
        catch (Exception e) { RebindControlsMod.Log.Warning("controls list: " + e.Message); }
      }
    }

    // The page's rows: a note, the game's rows under a header per map, the mod keybinds under a
    // header per mod, and Reset All.
    private static List<Entry> Entries() {
      var all = new List<Entry> { new Entry { Kind = Kind.Note } };
      // The game's rows, under a header apiece.
      string map = null;
      foreach (var row in GameControls.Rows) {
        if (row.Map != map) {
          map = row.Map;
          all.Add(new Entry { Kind = Kind.Header, Label = Lang.T(GameControls.MapTitle(map)), Section = "game:" + map });
        }
        var one = new Entry { Kind = Kind.Control, Label = Lang.T(row.Label), Scope = row.Map };
        foreach (var key in row.Keys) one.Keys.Add(GameSlot(key));
        foreach (var btn in row.Buttons) one.Buttons.Add(GameSlot(btn));
        one.FixedKeys.AddRange(row.FixedKeys);
        one.FixedButtons.AddRange(row.FixedButtons);
        all.Add(one);
      }
      // Mod keybinds, in the section of the mod that asked.
      var mods = new List<string>();
      var kbs = Keybinds.All();
      // Mods appear in the order their first keybind comes in Keybinds.All().
      foreach (var k in kbs) if (!mods.Contains(k.ModId)) mods.Add(k.ModId);
      foreach (var modId in mods) {
        var ks = kbs.FindAll(k => k.ModId == modId);
        all.Add(
            new Entry { Kind = Kind.Header, Label = Lang.T(ks[0].ModName ?? modId), Section = modId });
        foreach (var k in ks) {
          // A label callback that throws or returns null falls back to the key's id.
          string PromptName() { try { return k.Label?.Invoke() ?? k.Id; } catch { return k.Id; } }
          var mod = new Entry { Kind = Kind.Control, Label = Lang.T(PromptName()) };
          mod.Keys.Add(new Slot { Id = $"mod:{modId}/{k.Id}:kb", Pad = false,
            Scope = "Gameplay",
            Path = () => k.Keyboard, Default = () => k.DefaultKeyboard,
            Set = p => SetMod(k, false, p) });
          // Keyboard-only keys get no pad cell, so in the pad columns their row shows only the
          // name.
          if (!k.KeyboardOnly)
          mod.Buttons.Add(new Slot { Id = $"mod:{modId}/{k.Id}:pad", Pad = true,
            Scope = "Gameplay",
            Path = () => k.Gamepad, Default = () => k.DefaultGamepad,
            Set = p => SetMod(k, true, p) });
          all.Add(mod);
        }
      }
      all.Add(new Entry { Kind = Kind.ResetAll });
      return all;
    }

    // A game rebindable, as one cell.
    private static Slot GameSlot(GameSlot s) =>
      new Slot { Id = "game:" + s.Key, Pad = s.Pad, Scope = s.Map, Path = () => s.Path, Default = () => s.Default, Set = p => GameControls.Set(s, p) };

    private static void SetMod(Keybind k, bool pad, string value) {
      var current = pad ? k.Gamepad : k.Keyboard;
      // No change means no version bump, so setting a key to its current value does not rebuild
      // the page.
      if (value == current) return;
      if (pad) k.Gamepad = value; else k.Keyboard = value;
      // The bump changes the rebuild key, so the page redraws at the next check, at most half a
      // second later.
      _modVersion++;
    }

    // Which binding ids share a path with another binding of their device class within one scope.
    // A group only counts when one of its bindings was changed; fixed bindings count but carry no id.
    private static HashSet<string> Conflicts(List<Entry> entries) {
      var uses = new Dictionary<string, List<(string Id, bool Changed)>>();
      void Use(string scope, bool pad, string path, string id, bool changed) {
        // An unbound slot (empty path) never conflicts. Neither does anything in an entry without
        // a scope; mod entries have none.
        if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(scope)) return;
        // The device class is part of the key, so a keyboard path and a pad path that read the
        // same never count as a clash.
        var key = $"{scope}|{pad}|{path}";
        if (!uses.TryGetValue(key, out var list))
          uses[key] = list = [];
        list.Add((id, changed));
      }
      foreach (var e in entries) {
        if (e.Kind != Kind.Control) continue;
        foreach (var k in e.Keys) Use(k.Scope, false, k.Path(), k.Id, k.Changed);
        foreach (var b in e.Buttons) Use(b.Scope, true, b.Path(), b.Id, b.Changed);
        // Fixed bindings go in with a null id, so they can make a rebound partner red but are
        // never marked themselves.
        foreach (var f in e.FixedKeys) Use(e.Scope, false, f, null, false);
        foreach (var f in e.FixedButtons) Use(e.Scope, true, f, null, false);
      }
      var conflicted = new HashSet<string>();
      foreach (var list in uses.Values) {
        // A group of one is no conflict, and neither is a group where every binding is still at
        // its default. For example, a game row and a mod key both on Space in Gameplay are only
        // marked once one of them has been rebound.
        if (list.Count < 2 || !list.Exists(u => u.Changed)) continue;
        foreach (var u in list) { if (u.Id != null) conflicted.Add(u.Id); }
      }
      return conflicted;
    }

    // Reset every editable binding, keyboard or controller per the button pressed: the game's
    // through GameControls, the mod keys to the defaults they were built with.
    private static void ResetAll(bool pad) {
      GameControls.ResetAll(pad);
      foreach (var k in Keybinds.All()) {
        if (pad) { if (!k.KeyboardOnly) k.Gamepad = k.DefaultGamepad; }
        else k.Keyboard = k.DefaultKeyboard;
      }
      // Bumped even when nothing changed, so a Reset All press always redraws the page.
      _modVersion++;
    }

    // The game's navigator says whether the mouse is in charge; without one, it is.
    private static bool MouseMode() {
      try {
        // A navigator that throws also counts as mouse mode.
        return SingletonPersistent<UINavigator>.Instance == null
            || SingletonPersistent<UINavigator>.Instance.CurrentNavigationMode == NavigationMode.Mouse;
      } catch { return true; }
    }

    private static HashSet<string> _conflicts = [];

    // -------------------------------------------------------------------
    // THE SCREENS
    // -------------------------------------------------------------------

    private static readonly Color Conflict = new(0.9f, 0.22f, 0.2f, 1f);
    private static readonly Color Gold = new(0.96f, 0.76f, 0.3f, 1f);
    private static readonly Color Dim = new(1f, 1f, 1f, 0.6f);

    private sealed class Entry {
      public Kind Kind;
      public string Label;   // rows, notes, headers.
      public string Section; // a header's id, so the page can open at it.
      public string Scope;   // the map a binding's conflicts are counted within.
      public readonly List<Slot> Keys = [];
      public readonly List<Slot> Buttons = [];
      public readonly List<string> FixedKeys = [];
      public readonly List<string> FixedButtons = [];
      /// <summary>
      /// OnOpened sums these same heights to find a header, so they must match the row heights
      /// Build lays out.
      /// </summary>
      public float Height =>
        Kind == Kind.Header ? 96f : Kind == Kind.Note ? 150f : 90f;
    }

    // One layout panel: its hidden prompt list, our scroll list and the label that is copied.
    private sealed class Column {
      public RectTransform Root;
      public GameObject Prompts;
      public ScrollRect Scroll;
      public RectTransform Content;
      public TMP_Text LabelTemplate;  // the panel's own row text, copied for the list's labels.
      public bool Pad;
      public bool PlayStation;        // the PS5 layout panel.
      public float Width;
      public readonly List<List<Cell>> Lines = [];
      public readonly List<(TMP_Text Text, string Fallback, Entry Entry)> Labels = [];

      // The glyph set the column draws: the keyboard's, the PS5's, or the connected pad's
      // (Xbox when a PlayStation pad is shown on the generic controller panel).
      public InputDeviceType Device => Pad
          ? (PlayStation ? InputDeviceType.PlayStation
              : Icons.PadType() == InputDeviceType.PlayStation ? InputDeviceType.Xbox : Icons.PadType())
          : InputDeviceType.Keyboard;
    }

    private sealed class Cell {
      public GameObject GameObject;
      public Slot Slot;       // null for the Reset All button and the [fixed] labels.
      public bool ResetAll;
      public Image Glow;
      public Column Column;
      public int Line;
    }

    private sealed class Screen {
      private readonly Transform _panel;
      private readonly Selectable _tab;      // the Controls tab button, left of the list.
      private readonly List<Column> _columns = [];  // one per layout panel, built in init.
      private readonly List<Cell> _cells = [];
      private List<Entry> _entries = [];
      private string _built;
      private bool _wasOpen;
      private float _scrollY;   // whole-page scroll is shared by all columns.
      private float _nextCheck;     // the rebuild check: not every frame.
      private float _nextFit;       // font fitting, twice a second.
      private string _visibleKey;   // which columns are shown; navigation is relinked when it changes.
      public bool Broken { get; private set; }

      public bool Dead => _panel == null || _panel.WasCollected;
      public bool Is(Transform t) => !Dead && _panel.Pointer == t.Pointer;

      // A panel whose list could not be built: marked broken, so it is not tried again.
      public static Screen Failed(Transform panel) => new(panel);
      private Screen(Transform panel) { _panel = panel; Broken = true; }

      public Screen(Transform panel, Selectable tab) {
        _panel = panel; _tab = tab;
        foreach (var name in new[] { "KeyboardLayout_Panel", "ControllerLayout_Panel",
                                     "PS5ControllerLayout_Panel" }) {
          var layout = Find(panel, name);
          if (layout == null) continue;
          var prompts = layout.Find("Prompts_Panel");
          if (prompts == null) continue;
          TMP_Text template = null;
          foreach (var t in prompts.GetComponentsInChildren<TMP_Text>(true))
            if (t.name == "Action_Text") { template = t; break; }
          if (template == null) continue;
          var col = new Column {
            Root = layout.GetComponent<RectTransform>(),
            Prompts = prompts.gameObject,
            LabelTemplate = template,
            Pad = !name.StartsWith("Keyboard"),
            PlayStation = name.StartsWith("PS5"),
          };
          BuildScroll(col, prompts.GetComponent<RectTransform>());
          _columns.Add(col);
        }
        if (_columns.Count == 0) throw new InvalidOperationException("no keyboard / controller layout in the Controls panel");
        RebindControlsMod.Log.Msg($"Controls list added ({_columns.Count} columns)");
      }

      // An object under the panel, by name, depth first.
      private static Transform Find(Transform t, string name) {
        if (t.name == name) return t;
        for (int i = 0; i < t.childCount; i++) { var h = Find(t.GetChild(i), name); if (h != null) return h; }
        return null;
      }

      // A scroll list over the prompts' place in the layout, masked to its viewport; the stock
      // ScrollRect does the scrolling.
      private static void BuildScroll(Column col, RectTransform prompts) {
        var go = new GameObject("RebindControls_List");
        var root = go.AddComponent<RectTransform>();
        root.SetParent(col.Root, false);
        root.anchorMin = prompts.anchorMin;
        root.anchorMax = prompts.anchorMax;
        root.pivot = new Vector2(0f, 0f);
        // With pivot (0,0), this puts the list's bottom-left corner where the prompts' corner was,
        // then 24 further left. For example, prompts at (100, 50), pivot (0.5, 0.5), size (800,
        // 600) give (-324, -250) and a size of (848, 612).
        root.anchoredPosition = prompts.anchoredPosition - Vector2.Scale(prompts.pivot, prompts.sizeDelta) + new Vector2(-24f, 0f);
        root.sizeDelta = prompts.sizeDelta + new Vector2(48f, 12f);

        // Rows use the prompts' own width, not the list's 48 wider one. Each row is offset 24 in
        // Build, so rows line up with where the prompts were.
        col.Width = prompts.sizeDelta.x;

        var scroll = go.AddComponent<ScrollRect>();
        scroll.horizontal = false;
        scroll.vertical = true;
        scroll.movementType = ScrollRect.MovementType.Clamped;
        scroll.scrollSensitivity = 60f;
        scroll.inertia = false;

        var view = new GameObject("Viewport").AddComponent<RectTransform>();
        view.SetParent(root, false);
        view.anchorMin = Vector2.zero;
        view.anchorMax = Vector2.one;
        view.offsetMin = view.offsetMax = Vector2.zero;
        view.gameObject.AddComponent<RectMask2D>();
        // An invisible Image lets the empty parts of the viewport catch pointer raycasts, so
        // dragging and the wheel work between rows.
        view.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0f);

        var content = new GameObject("Content").AddComponent<RectTransform>();
        content.SetParent(view, false);
        // Top-anchored and stretched across the width, so anchoredPosition.y is how far the list
        // is scrolled down.
        content.anchorMin = new Vector2(0f, 1f);
        content.anchorMax = new Vector2(1f, 1f);
        content.pivot = new Vector2(0.5f, 1f);
        content.sizeDelta = Vector2.zero;
        content.anchoredPosition = Vector2.zero;

        scroll.viewport = view;
        scroll.content = content;
        col.Scroll = scroll;
        col.Content = content;
      }

      // -----------------------------------------------------------------
      // PER FRAME
      // -----------------------------------------------------------------

      public void Update() {
        bool open = _panel.gameObject.activeInHierarchy;
        bool opened = open && !_wasOpen;
        _wasOpen = open;
        if (!open) return;
        // The game's own prompts stay hidden while our list is shown.
        foreach (var col in _columns)
          if (col.Prompts != null && col.Prompts.activeSelf) col.Prompts.SetActive(false);
        if (opened || Time.unscaledTime >= _nextCheck) {
          _nextCheck = Time.unscaledTime + 0.5f;
          Keybinds.All();     // every mod may have registered in the meantime.
          // Any change to the game's tables, the mod list, a mod binding, the connected pad type
          // or the language changes this key and rebuilds every column. A pad type change matters
          // because it swaps the glyph set.
          var key = $"{GameControls.Version}/{GameControls.Rows.Count}/{Keybinds.Version}/{_modVersion}/{Icons.PadType()}/{Lang.Version}";
          if (key != _built) Rebuild(key);
        }
        // Navigation is relinked when a column appears or disappears.
        var visible = "";
        foreach (var col in _columns)
          visible += col.Root.gameObject.activeInHierarchy ? "1" : "0";
        if (visible != _visibleKey) { _visibleKey = visible; LinkNavigation(); }
        // This runs after the rebuild check, so on first open the entries and cells already exist.
        if (opened) OnOpened();
        Countdowns();
        if (Time.unscaledTime >= _nextFit) {
          _nextFit = Time.unscaledTime + 0.5f;
          foreach (var col in _columns) Lang.FitFonts(col.Content);
        }
        ResetKey();
        KeepSelectionVisible();
        SyncScroll();
        WheelBetweenColumns();
        Highlight();
      }

      // The tab came into view: scroll to the requested section, and unless the mouse is in
      // charge with no section asked for, select the first binding from there.
      private void OnOpened() {
        // The section request is used once; later openings start with no section.
        var focus = FocusSection; FocusSection = null;
        int first = 0;
        if (focus != null) {
          int i = _entries.FindIndex(e => e.Kind == Kind.Header && e.Section == focus);
          if (i >= 0) {
            first = i;
            float y = 0f;
            // Scroll offset is the sum of the heights above the header. For example, note, header,
            // then three rows before it give 150 + 96 + 3 × 90 = 516.
            for (int j = 0; j < i; j++) y += _entries[j].Height;
            SetScroll(y);
          }
        }
        if (MouseMode() && focus == null) return;
        // VisibleColumns is sorted by x, so this is the leftmost column.
        var col = VisibleColumns().Find(_ => true);
        if (col == null) return;
        // Lines match entries one to one, so the header's entry index is also its line index.
        for (int i = first; i < col.Lines.Count; i++) {
          var c = col.Lines[i].Find(c => c.Slot != null);
          if (c != null) { Select(c.GameObject); return; }
        }
      }

      private void Rebuild(string key) {
        _built = key;
        // The selection is keyed by slot id plus device class. Reset All has no slot, so it is
        // keyed as "reset".
        var keep = SelectedCell();
        // The selection, to put back after the rebuild.
        string selectedId = keep == null ? null
          : (keep.ResetAll ? "reset" : keep.Slot?.Id) + (keep.Column.Pad ? "|pad" : "|kb");

        _entries = Entries();
        // Conflicts must be known before Build, because Key reads them to draw the red rings. The
        // set is static and shared by every screen.
        _conflicts = Conflicts(_entries);
        _cells.Clear();
        foreach (var col in _columns) {
          Build(col);
          Lang.FitFonts(col.Content);
        }
        LinkNavigation();
        if (selectedId != null) {
          var c = _cells.Find(c => ((c.ResetAll ? "reset" : c.Slot?.Id) + (c.Column.Pad ? "|pad" : "|kb")) == selectedId);
          if (c != null) Select(c.GameObject);
        }
      }

      private void Build(Column col) {
        for (int i = col.Content.childCount - 1; i >= 0; i--) {
          var go = col.Content.GetChild(i).gameObject;
          // Destroy only takes effect at the end of the frame, so the old row is switched off
          // first; otherwise it would still draw and take clicks beside its replacement until
          // then.
          go.SetActive(false);
          UnityEngine.Object.Destroy(go);
        }
        col.Lines.Clear();
        col.Labels.Clear();
        var device = col.Device;
        float y = 0f;
        for (int i = 0; i < _entries.Count; i++) {
          var entry = _entries[i];
          var row = new GameObject("Row" + i).AddComponent<RectTransform>();
          row.SetParent(col.Content, false);
          row.anchorMin = new Vector2(0f, 1f);
          row.anchorMax = new Vector2(0f, 1f);
          row.pivot = new Vector2(0f, 1f);
          row.anchoredPosition = new Vector2(24f, -y);
          row.sizeDelta = new Vector2(col.Width, entry.Height);
          y += entry.Height;
          var line = new List<Cell>();
          col.Lines.Add(line);
          switch (entry.Kind) {
            case Kind.Header:
              var header = Label(col, row, entry.Label, x: 0f, width: col.Width, color: Gold, scale: 1f, entry: entry);
              header.alignment = TextAlignmentOptions.BottomLeft; break;
            case Kind.Note: {
              Label(col, row,
                  Lang.T(col.Pad ? "Pick a button, then press the new one within 5 seconds. X / Square: back to the game's button."
                                 : "Click a key, then press the new one within 5 seconds. Delete: back to the game's key.")
                    + (_conflicts.Count > 0 ? "\n<color=#E8524A>" + Lang.T("Red: also used by another control.") + "</color>" : ""),
                  x: 0f, width: col.Width, color: Dim, scale: 0.62f, entry: entry).textWrappingMode = TextWrappingModes.Normal;
              break;
            }
            case Kind.ResetAll: {
              var reset = Key(col, row, null, device, line, i, Lang.T(col.Pad ? "Reset All Buttons" : "Reset All Keys"));
              reset.ResetAll = true;
              var pad = col.Pad;
              // A running capture is stopped before the reset, so it cannot write over the
              // restored binding.
              reset.GameObject.GetComponent<Button>().onClick.AddListener((UnityEngine.Events.UnityAction)new Action(() => { Capture.Abort(); ControlsUi.ResetAll(pad); }));
              Arrange(line, row, 0f, col.Width); break;
            }
          }
          if (entry.Kind == Kind.Control) {
            var slots = col.Pad ? entry.Buttons : entry.Keys;
            var fixedPaths = col.Pad ? entry.FixedButtons : entry.FixedKeys;
            foreach (var slot in slots) Key(col, row, slot, device, line, i, null);
            foreach (var f in fixedPaths) Key(col, row, null, device, line, i, null, fixedPath: f);
            // The name runs to the left of the cells.
            float width = Arrange(line, row, 568f, col.Width);
            Label(col, row, entry.Label, x: 0f, width: width - 20f, color: Color.white, scale: 1f, entry: entry);
          }
        }
        // Leaves 30 of padding under the last row.
        col.Content.sizeDelta = new Vector2(0f, y + 30f);
        // The shared scroll is kept, clamped to the new content height, so a rebuild does not jump
        // the page.
        col.Content.anchoredPosition = new Vector2(0f, Mathf.Clamp(_scrollY, 0f, Mathf.Max(0f, y + 30f - col.Scroll.viewport.rect.height)));
      }

      // A row's cells in a line from x, pulled left when they would run past the row; returns
      // where they start.
      private static float Arrange(List<Cell> cells, RectTransform row, float x, float width) {
        float total = 0f;
        foreach (var c in cells) total += c.GameObject.GetComponent<RectTransform>().sizeDelta.x + 10f;
        // Gaps fall only between cells: n cells have n − 1 gaps of 10.
        total -= 10f;
        // The cells are pulled left only as far as the row's start, never to a negative x.
        float start = Mathf.Max(0f, Mathf.Min(x, width - total));
        float at = start;
        foreach (var c in cells) {
          var rt = c.GameObject.GetComponent<RectTransform>();
          rt.anchoredPosition = new Vector2(at, 0f);
          at += rt.sizeDelta.x + 10f;
        }
        return start;
      }

      private TMP_Text Label(Column col, RectTransform row, string text, float x, float width, Color color, float scale, Entry entry) {
        var go = UnityEngine.Object.Instantiate(col.LabelTemplate.gameObject, row, false);
        go.name = "Label";
        go.SetActive(true);
        foreach (var comp in go.GetComponents<MonoBehaviour>())
          if (comp != null && comp.GetIl2CppType().Name != "TextMeshProUGUI") UnityEngine.Object.DestroyImmediate(comp);
        var t = go.GetComponent<TMP_Text>();
        t.text = text;
        t.color = color;
        // A smaller scale turns the template's auto sizing off.
        if (scale != 1f) { t.enableAutoSizing = false; t.fontSize = col.LabelTemplate.fontSize * scale; }
        t.textWrappingMode = TextWrappingModes.NoWrap;
        t.overflowMode = TextOverflowModes.Ellipsis;   // past its width ends in an ellipsis.
        t.alignment = TextAlignmentOptions.MidlineLeft;
        t.raycastTarget = false;
        var rt = t.rectTransform;
        rt.anchorMin = new Vector2(0f, 0f);
        rt.anchorMax = new Vector2(0f, 1f);
        rt.pivot = new Vector2(0f, 0.5f);
        rt.anchoredPosition = new Vector2(x, 0f);
        rt.sizeDelta = new Vector2(width, 0f);
        // The original text is kept as the fallback that Countdowns restores after a capture.
        col.Labels.Add((t, text, entry));
        return t;
      }

      private Cell Key(Column col, RectTransform row, Slot slot, InputDeviceType device, List<Cell> cells, int line, string word, string fixedPath = null) {
        var path = slot != null ? slot.Path() : fixedPath;
        var go = new GameObject(slot != null ? "Key" : word != null ? "ResetAll" : "Fixed")
            .AddComponent<RectTransform>();
        go.SetParent(row, false);
        go.anchorMin = go.anchorMax = new Vector2(0f, 0.5f);
        go.pivot = new Vector2(0f, 0.5f);

        // A binding used twice sits on a red ring.
        bool conflict = slot != null && _conflicts.Contains(slot.Id);
        if (conflict) {
          var badge = new GameObject("Conflict").AddComponent<Image>();
          badge.rectTransform.SetParent(go, false);
          badge.rectTransform.anchorMin = Vector2.zero; badge.rectTransform.anchorMax = Vector2.one;
          badge.rectTransform.offsetMin = new Vector2(-6f, -6f);
          badge.rectTransform.offsetMax = new Vector2(6f, 6f);
          badge.sprite = Icons.Round(); badge.type = Image.Type.Sliced; badge.color = Conflict;
          badge.raycastTarget = false;
        }

        // The cell's gold ring: behind and slightly larger, hidden until the cell is in focus.
        var glow = new GameObject("Glow").AddComponent<Image>();
        glow.rectTransform.SetParent(go, false);
        glow.rectTransform.anchorMin = Vector2.zero; glow.rectTransform.anchorMax = Vector2.one;
        glow.rectTransform.offsetMin = new Vector2(-8f, -8f);
        glow.rectTransform.offsetMax = new Vector2(8f, 8f);
        glow.sprite = Icons.Round(); glow.type = Image.Type.Sliced;
        glow.color = new Color(Gold.r, Gold.g, Gold.b, 0f);
        glow.raycastTarget = false;

        var cap = new GameObject("Icon").AddComponent<Image>();
        cap.rectTransform.SetParent(go, false);
        cap.rectTransform.anchorMin = Vector2.zero; cap.rectTransform.anchorMax = Vector2.one;
        cap.rectTransform.offsetMin = cap.rectTransform.offsetMax = Vector2.zero;

        // The device's glyph where there is one; otherwise a keycap with the word or key name on it.
        var sprite = word == null ? Icons.For(path, device) : null;
        float width = 76f;
        if (sprite != null) {
          cap.sprite = sprite; cap.preserveAspect = true;
          // A wider glyph keeps its proportions.
          float aspect = sprite.rect.height > 0f ? sprite.rect.width / sprite.rect.height : 1f;
          // For example, a 128 × 64 glyph has aspect 2 and becomes 152 wide; a narrower glyph
          // stays 76.
          width = Mathf.Max(76f, 76f * aspect);
        } else {
          cap.sprite = Icons.Keycap(); cap.type = Image.Type.Sliced;
          var t = UnityEngine.Object.Instantiate(col.LabelTemplate.gameObject, cap.transform, false).GetComponent<TMP_Text>();
          t.gameObject.name = "Word";
          t.gameObject.SetActive(true);
          foreach (var comp in t.GetComponents<MonoBehaviour>())
            if (comp != null && comp.GetIl2CppType().Name != "TextMeshProUGUI") UnityEngine.Object.DestroyImmediate(comp);
          var text = word ?? Icons.Word(path, device);
          t.text = text;
          t.enableAutoSizing = false;
          // The size is capped at 40, and text longer than two characters is shrunk to 80%. For
          // example, a 48 template gives 40 for "F1" and 32 for "Esc".
          t.fontSize = Mathf.Min(col.LabelTemplate.fontSize, 40f) * (text.Length <= 2 ? 1f : 0.8f);
          t.textWrappingMode = TextWrappingModes.NoWrap;
          t.alignment = TextAlignmentOptions.Center;
          t.color = Color.white; t.raycastTarget = false;
          t.rectTransform.anchorMin = Vector2.zero; t.rectTransform.anchorMax = Vector2.one;
          t.rectTransform.offsetMin = t.rectTransform.offsetMax = Vector2.zero;
          // The keycap grows with its text.
          width = Mathf.Max(76f, t.GetPreferredValues(text).x + 36f);
        }
        // Fixed keys are dimmed; a conflicting key is tinted red.
        if (slot == null && word == null) cap.color = new Color(1f, 1f, 1f, 0.75f);
        else if (conflict) cap.color = new Color(1f, 0.7f, 0.7f, 1f);
        go.sizeDelta = new Vector2(width, 76f);
        // A changed binding carries a gold dot on its corner.
        if (slot != null && slot.Changed) {
          var mark = new GameObject("Changed").AddComponent<Image>();
          mark.rectTransform.SetParent(go, false);
          mark.rectTransform.anchorMin = mark.rectTransform.anchorMax = new Vector2(1f, 1f);
          mark.rectTransform.pivot = new Vector2(0.5f, 0.5f);
          mark.rectTransform.anchoredPosition = new Vector2(-4f, -4f);
          mark.rectTransform.sizeDelta = new Vector2(22f, 22f);
          mark.sprite = Icons.Round(); mark.color = Gold;
          mark.raycastTarget = false;
        }
        var cell = new Cell { GameObject = go.gameObject, Slot = slot, Glow = glow, Column = col, Line = line };
        // Fixed cells get no Button and are not added to _cells, so navigation, selection and the
        // glow all pass over them.
        if (slot != null || word != null) {
          var button = go.gameObject.AddComponent<Button>();
          button.targetGraphic = cap;
          button.transition = Selectable.Transition.None;   // highlight is the glow's job.
          // Capture.Start gets the slot's own setter, so a finished capture writes through
          // GameControls or SetMod.
          if (slot != null) button.onClick.AddListener((UnityEngine.Events.UnityAction)new Action(() => Capture.Start(slot.Id, slot.Pad, slot.Set)));
          _cells.Add(cell);
        } else cap.raycastTarget = false;   // a fixed key is a key, not a target.
        cells.Add(cell);
        return cell;
      }
      // -----------------------------------------------------------------
      // NAVIGATION
      // -----------------------------------------------------------------

      // All visible columns are one navigation surface: left and right walk along the row, then continue into the
      // adjacent column; the leftmost cells lead back to the tab.
      private List<Column> VisibleColumns() {
        var columns = _columns.FindAll(c => c.Root != null && c.Root.gameObject.activeInHierarchy);
        columns.Sort((a, b) => a.Root.position.x.CompareTo(b.Root.position.x));
        return columns;
      }

      private void LinkNavigation() {
        var columns = VisibleColumns();
        int count = _entries.Count;
        for (int c = 0; c < columns.Count; c++) {
          var col = columns[c];
          for (int i = 0; i < col.Lines.Count; i++) {
            var line = col.Lines[i].FindAll(c => c.GameObject.GetComponent<Button>() != null);
            for (int j = 0; j < line.Count; j++) {
              var nav = new UnityEngine.UI.Navigation {
                mode = UnityEngine.UI.Navigation.Mode.Explicit,
                selectOnUp = Near(col, i, -1, j),
                selectOnDown = Near(col, i, 1, j),
                selectOnLeft = j > 0 ? Sel(line[j - 1]) : (c > 0 ? (Last(columns[c - 1], i) ?? _tab) : _tab),
                selectOnRight = j < line.Count - 1 ? Sel(line[j + 1]) : (c < columns.Count - 1 ? First(columns[c + 1], i) : null)
              };
              line[j].GameObject.GetComponent<Button>().navigation = nav;
            }
          }
        }
        // The tab's Right leads to the first cell of the leftmost column.
        if (_tab != null && columns.Count > 0) {
          var nav = _tab.navigation;
          // Only an explicit navigation on the tab is edited; other modes are left alone.
          if (nav.mode == UnityEngine.UI.Navigation.Mode.Explicit) {
            Selectable f = First(columns[0], 0);
            for (int i = 1; f == null && i < count; i++) f = First(columns[0], i);
            nav.selectOnRight = f;
            _tab.navigation = nav;
          }
        }
      }

      private static Selectable Sel(Cell c) => c == null ? null : c.GameObject.GetComponent<Button>();

      // The cell nearest position j on the next line in the step's direction that has one.
      private static Selectable Near(Column col, int line, int step, int j) {
        for (int i = line + step; i >= 0 && i < col.Lines.Count; i += step) {
          var cells = col.Lines[i].FindAll(c => c.GameObject.GetComponent<Button>() != null);
          // When the next line is shorter, focus goes to its last cell.
          if (cells.Count > 0) return Sel(cells[Math.Min(j, cells.Count - 1)]);
        }
        return null;
      }

      private static Selectable First(Column col, int line) {
        if (line >= col.Lines.Count) return null;
        var c = col.Lines[line].Find(c => c.GameObject.GetComponent<Button>() != null);
        return Sel(c) ?? Near(col, line, -1, 0) ?? Near(col, line, 1, 0);
      }

      private static Selectable Last(Column col, int line) {
        if (line >= col.Lines.Count) return null;
        var row = col.Lines[line].FindAll(c => c.GameObject.GetComponent<Button>() != null);
        // 99 stands for "as far right as possible"; Near clamps it to the line's last cell.
        return row.Count > 0 ? Sel(row[row.Count - 1]) : (Near(col, line, -1, 99) ?? Near(col, line, 1, 99));
      }

      private Cell SelectedCell() {
        var selected = EventSystem.current?.currentSelectedGameObject;
        if (selected == null) return null;
        return _cells.Find(c => c.GameObject != null && c.GameObject.Pointer == selected.Pointer);
      }

      // Selection goes through the game's navigator so its own state follows; the plain
      // EventSystem if that fails.
      private static void Select(GameObject go) {
        try { SingletonPersistent<UINavigator>.Instance?.SetSelected(go); }
        catch { EventSystem.current?.SetSelectedGameObject(go); }
      }
      // -----------------------------------------------------------------
      // RESET ONE
      // -----------------------------------------------------------------

      // On a focused cell whose binding was changed: Delete or Backspace, or X / Square on a
      // pad, puts it back to its default.
      private void ResetKey() {
        // During a capture, Delete, Backspace and the west button count as the captured input, not
        // as a reset.
        if (Capture.Active) return;
        var c = SelectedCell();
        if (c?.Slot == null || !c.Slot.Changed) return;
        var kb = Keyboard.current;
        bool pressed = kb != null && (kb.deleteKey.wasPressedThisFrame || kb.backspaceKey.wasPressedThisFrame);
        // The west button on any connected pad counts.
        foreach (var pad in Gamepad.all) pressed |= pad.buttonWest.wasPressedThisFrame;
        if (!pressed) return;
        var s = c.Slot;
        // Writing the default goes through the slot's setter, which bumps a version, so the page
        // redraws with the dot and any red marks gone.
        s.Set(s.Default());
      }

      // -----------------------------------------------------------------
      // PROMPT TEXT: a row's label shows the capture countdown while one of its cells captures
      // -----------------------------------------------------------------

      private void Countdowns() {
        foreach (var col in _columns)
        foreach (var (text, fallback, entry) in col.Labels) {
          if (text == null || entry.Kind != Kind.Control) continue;
          string countdown = null;
          // The first slot in the row that is capturing decides the text; once one is found, ??=
          // stops asking the rest.
          foreach (var slot in col.Pad ? entry.Buttons : entry.Keys) countdown ??= Capture.Text(slot.Id);
          string want = countdown ?? fallback;
          // Only written when it differs, so the text is not set again every frame.
          if (text.text != want) {
            text.text = want;
            text.color = countdown != null ? Gold : Color.white;
          }
        }
      }

      // -----------------------------------------------------------------
      // SELECTION GLOW: gold when focused (hovered, in mouse mode), pulsing while capturing
      // -----------------------------------------------------------------

      private void Highlight() {
        var selected = UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject;
        bool mouse = MouseMode();
        // Without a mouse, a point off-screen means no cell counts as hovered.
        var pointer = UnityEngine.InputSystem.Mouse.current?.position.ReadValue() ?? new Vector2(-1f, -1f);
        var canvas = _panel.GetComponentInParent<Canvas>();
        // A screen-space overlay canvas needs a null camera for the hit test.
        var cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
        foreach (var cell in _cells) {
          if (cell.GameObject == null || cell.Glow == null) continue;
          bool capturing = cell.Slot != null && Capture.Text(cell.Slot.Id) != null;
          bool focused = mouse
              ? RectTransformUtility.RectangleContainsScreenPoint(cell.GameObject.GetComponent<RectTransform>(), pointer, cam)
              : selected != null && selected.Pointer == cell.GameObject.Pointer;
          // While capturing, alpha pulses between 0.6 and 1.0, about every 0.79 seconds (π / 4).
          float want = capturing ? 0.6f + 0.4f * Mathf.Abs(Mathf.Sin(Time.unscaledTime * 4f))
                            : focused ? 0.9f : 0f;
          // Small differences are ignored, so a steady glow is not written every frame.
          if (Mathf.Abs(cell.Glow.color.a - want) > 0.01f)
            cell.Glow.color = new Color(Gold.r, Gold.g, Gold.b, want);
        }
      }

      private void KeepSelectionVisible() {
        var cell = SelectedCell();
        // Only with keyboard or pad navigation; in mouse mode, moving the pointer over a cell must
        // not scroll the page.
        if (cell == null || MouseMode()) return;
        var view = cell.Column.Scroll.viewport;
        var corners = new Il2CppStructArray<Vector3>(4);
        cell.GameObject.GetComponent<RectTransform>().GetWorldCorners(corners);
        // World corners come bottom-left, top-left, top-right, bottom-right, so [1] is the top and
        // [0] the bottom.
        float top = view.InverseTransformPoint(corners[1]).y;
        float bottom = view.InverseTransformPoint(corners[0]).y;
        // Keeps 100 clear above the cell (room for a header) and 40 below it. For example, a top
        // at 50 with yMax 120 needs 150 − 120 = 30 more, so the page scrolls up by 30.
        const float up = 100f, down = 40f;
        float delta = 0f;
        if (top + up > view.rect.yMax) delta = top + up - view.rect.yMax;
        else if (bottom - down < view.rect.yMin) delta = bottom - down - view.rect.yMin;
        if (Mathf.Abs(delta) > 0.5f) SetScroll(cell.Column.Content.anchoredPosition.y - delta);
      }

      private void WheelBetweenColumns() {
        var mouse = UnityEngine.InputSystem.Mouse.current;
        if (mouse == null) return;
        float wheel = mouse.scroll.ReadValue().y;
        if (Mathf.Abs(wheel) < 0.01f) return;
        var canvas = _panel.GetComponentInParent<Canvas>();
        var cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
        var pointer = mouse.position.ReadValue();
        var root = _panel.GetComponent<RectTransform>();
        // The wheel is handled here only over the panel and outside every visible viewport, since
        // the ScrollRects handle it there.
        if (root == null || !RectTransformUtility.RectangleContainsScreenPoint(root, pointer, cam)) return;
        foreach (var col in _columns)
          if (col.Root.gameObject.activeInHierarchy &&
              RectTransformUtility.RectangleContainsScreenPoint(col.Scroll.viewport, pointer, cam))
            return;
        // Only the wheel's direction counts: each frame with a wheel reading scrolls 60.
        SetScroll(_scrollY - Mathf.Sign(wheel) * 60f);
      }

      // A drag moves the ScrollRect's own content, so copy that between the columns.
      private void SyncScroll() {
        foreach (var col in _columns) {
          float source = col.Content.anchoredPosition.y;
          // The first visible column whose content moved becomes the source; hidden columns are
          // skipped.
          if (Mathf.Abs(source - _scrollY) > 0.5f && col.Root.gameObject.activeInHierarchy) {
            SetScroll(source);
            return;
          }
        }
      }

      private void SetScroll(float y) {
        foreach (var col in _columns) {
          // Each column is clamped against its own height, so _scrollY ends at the last column's
          // clamp.
          float max = Mathf.Max(0f, col.Content.sizeDelta.y - col.Scroll.viewport.rect.height);
          _scrollY = Mathf.Clamp(y, 0f, max);
          col.Content.anchoredPosition = new Vector2(0f, _scrollY);
        }
      }
    }
  }
}
