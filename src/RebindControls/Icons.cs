/*
 * Supplies what the controls list shows for a binding path: two sprites drawn in code, the game's
 * own "key_" sprites and short text labels. Keycap and Round draw their sprite once and redraw it
 * only after the object has been collected. For and Word split a path such as
 * "<Gamepad>/buttonSouth" into device and control, then map the control through the static tables,
 * picking the sheet or wording by the device type that PadType reports. For then resolves the
 * sprite name through Find, which caches loaded sprites by name and rescans Resources at most once
 * every three seconds while names are missing.
 */
using Il2CppInterop.Runtime.InteropTypes;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using BrigadeModMenu;

namespace RebindControls
{
    internal static class Icons
    {
        // The game's own key sprites, found among those already loaded.
        private static readonly Dictionary<string, Sprite> Sprites = new Dictionary<string, Sprite>();
        /// <summary>
        /// Starting far in the past makes the first Find scan at once.
        /// </summary>
        private static float _scannedAt = -100f;

        /// <summary>
        /// Each is checked with WasCollected as well, so a sprite freed on the game side is drawn
        /// again.
        /// </summary>
        private static Sprite _keycap, _round;

        // A rounded keycap with a dark fill and a lighter edge, drawn once and kept.
        internal static Sprite Keycap()
        {
            if (_keycap != null && !_keycap.WasCollected) return _keycap;

            const int SIZE = 96;
            var px = new Color32[SIZE * SIZE];
            // c is the centre (47.5), half the half-width of the cap and r its corner radius.
            float c = (SIZE - 1) / 2f, half = 45f, r = 14f;
            Color fill = new Color(0.16f, 0.16f, 0.22f, 1f);
            Color edge = new Color(0.36f, 0.36f, 0.46f, 1f);
            for (int y = 0; y < SIZE; y++)
            {
                for (int x = 0; x < SIZE; x++)
                {
                    // Signed distance to the rounded rectangle: negative inside, positive outside.
                    // At the centre pixel dx = dy = 0.5 - 31 = -30.5, so d = -30.5 - 14 = -44.5;
                    // at corner pixel (0,0) dx = dy = 16.5, so d ≈ 23.3 - 14 = 9.3.
                    float dx = Mathf.Abs(x - c) - (half - r), dy = Mathf.Abs(y - c) - (half - r);
                    float d = new Vector2(Mathf.Max(dx, 0f), Mathf.Max(dy, 0f)).magnitude + Mathf.Min(Mathf.Max(dx, dy), 0f) - r;
                    // A one-pixel ramp across the edge: d = 0 gives alpha 0.5, the centre's -44.5
                    // gives 1, the corner's 9.3 gives 0.
                    float a = Mathf.Clamp01(0.5f - d);
                    // Pure fill where d ≤ -4.5 and pure edge colour from d ≥ -3.5, giving a
                    // lighter rim about four pixels wide.
                    Color body = Color.Lerp(fill, edge, Mathf.Clamp01(d + 4.5f));
                    px[y * SIZE + x] = new Color32((byte)(body.r * 255), (byte)(body.g * 255), (byte)(body.b * 255), (byte)(a * 255));
                }
            }

            // HideAndDontSave keeps the texture out of scene saving and unloading, so the cached
            // sprite stays usable.
            var tex = new Texture2D(SIZE, SIZE, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
            tex.SetPixels32(px);
            tex.Apply();
            // A 28-pixel border on each side lets the sprite be nine-sliced, so its corners keep
            // their shape when stretched.
            var sprite = Sprite.Create(tex, new Rect(0, 0, SIZE, SIZE), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(28, 28, 28, 28));
            sprite.hideFlags = HideFlags.HideAndDontSave;
            _keycap = sprite;
            return _keycap;
        }

        // A plain white rounded square with soft edges, for the caller to tint.
        internal static Sprite Round()
        {
            if (_round != null && !_round.WasCollected) return _round;
            const int SIZE = 64;
            var px = new Color32[SIZE * SIZE];
            float c = (SIZE - 1) / 2f, half = 31f, r = 16f;   // inset so the antialiased edge doesn't clip
            for (int y = 0; y < SIZE; y++)
            {
                for (int x = 0; x < SIZE; x++)
                {
                    float dx = Mathf.Abs(x - c) - (half - r), dy = Mathf.Abs(y - c) - (half - r);
                    float d = new Vector2(Mathf.Max(dx, 0), Mathf.Max(dy, 0)).magnitude + Mathf.Min(Mathf.Max(dx, dy), 0) - r;
                    float a = Mathf.Clamp01(0.5f - d);
                    px[y * SIZE + x] = new Color32(255, 255, 255, (byte)(a * 255));
                }
            }
            var tex = new Texture2D(SIZE, SIZE, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
            tex.SetPixels32(px);
            tex.Apply();
            // The same drawing with a 20-pixel border, sized for the smaller 64-pixel square.
            var sprite = Sprite.Create(tex, new Rect(0, 0, SIZE, SIZE), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(20f, 20f, 20f, 20f));
            sprite.hideFlags = HideFlags.HideAndDontSave;
            _round = sprite;
            return _round;
        }

        // Whichever device this session is played on, as the game's navigator
        // reports it; a gamepad when that can't be told.
        internal static InputDeviceType PadType()
        {
            // Any exception while reading the navigator also counts as a gamepad.
            try
            {
                InputDeviceType t = SingletonPersistent<UINavigator>.Instance != null
                    ? SingletonPersistent<UINavigator>.Instance.CurrentInputDeviceType
                    : InputDeviceType.Gamepad;
                return t == InputDeviceType.Unknown ? InputDeviceType.Gamepad : t;
            }
            catch { return InputDeviceType.Gamepad; }
        }

        // The game's sprite for one binding path, on the sheet of the device
        // being played.
        internal static Sprite For(string path, InputDeviceType pad)
        {
            // Returns null for an empty path, a path without '/', or a control with no known
            // sprite.
            if (string.IsNullOrEmpty(path)) return null;
            int slash = path.IndexOf('/');
            if (slash < 0) return null;
            string device = path.Substring(0, slash), control = path.Substring(slash + 1);

            string key = null;
            if (device == "<Keyboard>")
            {
                // "<Keyboard>/escape" gives "key_pc_esc" and "<Keyboard>/a" gives "key_pc_a";
                // other multi-letter keys not in KeyNames get no sprite.
                if (KeyNames.TryGetValue(control, out string named)) key = "key_pc_" + named;
                else if (control.Length == 1) key = "key_pc_" + control.ToLowerInvariant();   // letters and digits
            }
            else if (device == "<Mouse>")
            {
                if (MouseNames.TryGetValue(control, out string m)) key = "key_pc_" + m;
            }
            else if (device == "<Gamepad>" && PadNames.TryGetValue(control, out var p))
            {
                // A Steam Deck falls back to the Xbox sheet where it has no sprite of its own.
                string sheet = pad == InputDeviceType.PlayStation ? p.PlayStation
                             : pad == InputDeviceType.SteamDeck ? p.SteamDeck ?? p.Xbox
                             : p.Xbox;
                if (sheet != null) key = "key_" + sheet;
            }
            return key != null ? Find(key) : null;
        }

        // The words for one binding's path, for the device being played.
        internal static string Word(string path, InputDeviceType pad)
        {
            // No path shows as an em dash.
            if (string.IsNullOrEmpty(path)) return "—";
            int slash = path.IndexOf('/');
            string device = slash < 0 ? "" : path.Substring(0, slash);
            // A path without '/' is treated as a bare control name with no device.
            string control = slash < 0 ? path : path.Substring(slash + 1);

            if (device == "<Gamepad>")
            {
                // Only the plain Gamepad type gets these letters; the other types fall through to
                // PadWords, so leftTrigger reads "L2" there.
                if (pad == InputDeviceType.Gamepad && control == "leftTrigger") return "LT";
                if (pad == InputDeviceType.Gamepad && control == "rightTrigger") return "RT";
                if (pad == InputDeviceType.Gamepad && control == "leftStickPress") return "LS";
                if (pad == InputDeviceType.Gamepad && control == "rightStickPress") return "RS";
                if (pad == InputDeviceType.PlayStation && control == "select") return "Share";
                if (PadWords.TryGetValue(control, out string w)) return w;
            }
            // Reached for any device, including gamepad controls PadWords doesn't cover.
            if (KeyWords.TryGetValue(control, out string word)) return word;
            // Next comes Keybinds.DisplayName when it returns a non-empty string, and last the raw
            // control name.
            return Keybinds.DisplayName(path) is string named && named.Length > 0 ? named : control;
        }

        // Found by name among the loaded sprites whose names start with "key_".
        // Re-scanned at most every 3s while the one wanted hasn't been seen yet.
        internal static Sprite Find(string name)
        {
            // A cached hit is used only while its object is still alive.
            if (Sprites.TryGetValue(name, out Sprite hit) && hit != null && !hit.WasCollected) return hit;
            // Within three seconds of the last scan a miss returns null without rescanning; an
            // empty cache rescans on every call.
            if (Time.unscaledTime - _scannedAt < 3f && Sprites.Count > 0) return null;
            _scannedAt = Time.unscaledTime;
            // Cleared first so sprites collected since the last scan don't linger.
            Sprites.Clear();
            foreach (Sprite s in Resources.FindObjectsOfTypeAll<Sprite>())
            {
                if (s != null && s.name.StartsWith("key_")) Sprites[s.name] = s;
            }
            return Sprites.TryGetValue(name, out hit) ? hit : null;
        }

        /// <summary>
        /// Control name to the suffix after "key_pc_" in the game's sprite names.
        /// </summary>
        private static readonly Dictionary<string, string> KeyNames = new Dictionary<string, string>
        {
            { "leftCtrl", "ctrl" }, { "rightCtrl", "ctrl" }, { "leftShift", "shift" }, { "rightShift", "shift" },
            { "enter", "enter" }, { "numpadEnter", "enter" }, { "escape", "esc" }, { "space", "space" },
            { "upArrow", "arrow_up" }, { "downArrow", "arrow_down" }, { "leftArrow", "arrow_left" }, { "rightArrow", "arrow_right" },
        };

        /// <summary>
        /// Mouse button to the suffix after "key_pc_"; the middle button uses the "scroll" sprite.
        /// </summary>
        private static readonly Dictionary<string, string> MouseNames = new Dictionary<string, string>
        {
            { "leftButton", "mouse1" }, { "rightButton", "mouse2" }, { "middleButton", "scroll" },
        };

        // The Xbox sheet, PlayStation's, and Steam Deck's where it has one.
        private static readonly Dictionary<string, (string Xbox, string PlayStation, string SteamDeck)> PadNames = new Dictionary<string, (string, string, string)>
        {
            { "buttonSouth", ("xbox_a", "playstation_cross", "steamdeck_a") }, { "buttonEast", ("xbox_b", "playstation_circle", "steamdeck_b") },
            { "buttonWest", ("xbox_x", "playstation_square", "steamdeck_x") }, { "buttonNorth", ("xbox_y", "playstation_triangle", "steamdeck_y") },
            { "leftShoulder", ("xbox_lb", "playstation_l1", "steamdeck_l1") }, { "rightShoulder", ("xbox_rb", "playstation_r1", "steamdeck_r1") },
            { "leftTrigger", ("xbox_lt", "playstation_l2", null) }, { "rightTrigger", ("xbox_rt", "playstation_r2", null) },
            { "start", ("xbox_start", "playstation_options", "steamdeck_start") }, { "select", ("xbox_options", null, null) },
            { "rightStickPress", ("xbox_rs", "playstation_r3", null) },
            { "dpad/up", ("xbox_up", "playstation_up", "steamdeck_up") }, { "dpad/down", ("xbox_down", "playstation_down", "steamdeck_down") },
            { "dpad/left", ("xbox_left", "playstation_left", "steamdeck_left") }, { "dpad/right", ("xbox_right", "playstation_right", "steamdeck_right") },
            { "dpad", ("xbox_up", "playstation_dpad", "steamdeck_dpad") },
            // A stick is keycaps on its own — no sheet prefix.
            { "leftStick", ("stick_l", "stick_l", "stick_l") }, { "rightStick", ("stick_r", "stick_r", "stick_r") },
        };

        // Short words for pad controls.
        private static readonly Dictionary<string, string> PadWords = new Dictionary<string, string>
        {
            { "leftTrigger", "L2" }, { "rightTrigger", "R2" },
            { "leftStickPress", "L3" }, { "rightStickPress", "R3" },
            { "select", "Select" }, { "start", "Start" },
            { "leftShoulder", "L1" }, { "rightShoulder", "R1" },
        };

        // Short words for keys and mouse buttons.
        private static readonly Dictionary<string, string> KeyWords = new Dictionary<string, string>
        {
            { "leftCtrl", "Ctrl" }, { "rightCtrl", "Ctrl" }, { "leftAlt", "Alt" }, { "rightAlt", "Alt" },
            { "leftShift", "Shift" }, { "rightShift", "Shift" },
            { "backspace", "Bksp" }, { "capsLock", "Caps" }, { "pageUp", "PgUp" }, { "pageDown", "PgDn" },
            { "insert", "Ins" }, { "delete", "Del" }, { "escape", "Esc" }, { "printScreen", "PrtSc" },
            { "scrollLock", "ScrLk" }, { "numLock", "NumLk" },
            { "leftMeta", "Win" }, { "rightMeta", "Win" }, { "contextMenu", "Menu" }, { "backquote", "`" },
            { "upArrow", "Up" }, { "downArrow", "Down" }, { "leftArrow", "Left" }, { "rightArrow", "Right" },
            { "backButton", "M4" }, { "forwardButton", "M5" }, { "middleButton", "M3" },
            { "leftButton", "M1" }, { "rightButton", "M2" },
        };
    }
}
