// Stand-in for the game itself: builds what it has loaded when its Options screen is open, in place
// of the game's scenes and assets. Its input asset, its Options screen with the Controls panel and
// three layout panels, an EventSystem, a UINavigator, two fonts and blank placeholder key sprites.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class Game
{
    private static readonly string Ascii = new string(Enumerable.Range(32, 95).Select(c => (char)c).ToArray());

    /// <summary>
    /// Loads the game with its Options screen open on the tab whose panel name contains openTab, and
    /// returns that screen.
    /// </summary>
    public static SettingsPanel Load(string openTab)
    {
        BuildInputAsset();
        // The game's font has plain ASCII; a second one also has Latin-1, Cyrillic and a few signs.
        var font = new TMP_FontAsset("GameFont", Ascii);
        new TMP_FontAsset("WideFont", Ascii + "…—→←↑↓" + new string(Enumerable.Range(0xA0, 0x60).Concat(Enumerable.Range(0x400, 0x100)).Select(c => (char)c).ToArray()));
        foreach (string name in ("key_pc_esc key_pc_enter key_pc_mouse1 key_pc_mouse2 key_xbox_a key_xbox_b key_xbox_x key_xbox_y " +
                                 "key_xbox_start key_playstation_cross key_playstation_circle key_playstation_square " +
                                 "key_playstation_triangle key_playstation_options").Split(' '))
            Placeholder(name, 64);
        Placeholder("key_pc_space", 128);

        EventSystem.current = new GameObject("EventSystem").AddComponent<EventSystem>();
        var navigator = new GameObject("UINavigator").AddComponent<UINavigator>();
        navigator.CurrentInputDeviceType = InputDeviceType.Keyboard;
        navigator.CurrentNavigationMode = NavigationMode.Mouse;
        SingletonPersistent<UINavigator>.Instance = navigator;

        // The canvas covers a 1920 × 1080 screen.
        var canvas = new GameObject("Canvas").AddComponent<Canvas>();
        RectTransform screen = canvas.GetComponent<RectTransform>();
        screen.anchoredPosition = new Vector2(960f, 540f);
        screen.sizeDelta = new Vector2(1920f, 1080f);
        var settings = Child("SettingsPanel", screen, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero)
            .gameObject.AddComponent<SettingsPanel>();
        string[] tabs = { "Video", "Audio", "Controls" };
        Button previous = null;
        for (int i = 0; i < tabs.Length; i++)
        {
            RectTransform panel = Child(tabs[i] + "_Panel", settings.transform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            panel.offsetMin = new Vector2(320f, 40f);
            panel.offsetMax = new Vector2(-40f, -120f);
            if (tabs[i] == "Controls") BuildControls(panel, font);

            RectTransform tab = Child(tabs[i] + "_Button", settings.transform, new Vector2(0f, 1f), new Vector2(0f, 1f),
                                     new Vector2(160f, -160f - 100f * i), new Vector2(240f, 80f));
            tab.gameObject.AddComponent<Image>();
            var button = tab.gameObject.AddComponent<Button>();
            // The tabs lead up and down to each other.
            button.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = previous };
            if (previous != null) previous.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = previous.navigation.selectOnUp, selectOnDown = button };
            previous = button;
            GameObject shown = panel.gameObject;
            button.onClick.AddListener(new Action(() => settings.Show(shown)));
            settings.subPanels.Add(new SettingsPanel.SubPanel { Panel = shown, Button = tab.gameObject });
        }
        settings.Show(settings.subPanels.First(s => s.Panel.name.Contains(openTab)).Panel);
        return settings;
    }

    /// <summary>
    /// The game's input asset: Gameplay and UI maps with keyboard, mouse and gamepad bindings. The
    /// UI map is on, as in the menus; Gameplay is off.
    /// </summary>
    public static InputActionAsset BuildInputAsset()
    {
        var asset = new InputActionAsset { name = "GameInput" };
        InputActionMap gameplay = asset.AddActionMap("Gameplay"), ui = asset.AddActionMap("UI");

        InputAction move = gameplay.AddAction("Move");
        move.AddCompositeBinding("2DVector").With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s")
            .With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
        move.AddCompositeBinding("2DVector").With("Up", "<Keyboard>/upArrow").With("Down", "<Keyboard>/downArrow")
            .With("Left", "<Keyboard>/leftArrow").With("Right", "<Keyboard>/rightArrow");
        move.AddBinding("<Gamepad>/leftStick");
        gameplay.AddAction("AlternateMove").AddBinding("<Gamepad>/dpad");
        Bind(gameplay, "OpenPauseMenu", "<Keyboard>/escape", "<Gamepad>/start");
        Bind(gameplay, "ShowStats", "<Keyboard>/tab", "<Gamepad>/select");
        Bind(gameplay, "ShowTooltips", "<Keyboard>/leftAlt", "<Gamepad>/leftStickPress");
        Bind(gameplay, "ShowRadialMenu", "<Keyboard>/e", "<Gamepad>/rightShoulder");
        Bind(gameplay, "SmartPing", "<Mouse>/middleButton", "<Gamepad>/leftShoulder");
        InputAction chat = gameplay.AddAction("QuickChat");
        chat.AddCompositeBinding("2DVector").With("Up", "<Keyboard>/1").With("Down", "<Keyboard>/4")
            .With("Left", "<Keyboard>/2").With("Right", "<Keyboard>/3");
        chat.AddCompositeBinding("2DVector").With("Up", "<Gamepad>/dpad/up").With("Down", "<Gamepad>/dpad/down")
            .With("Left", "<Gamepad>/dpad/left").With("Right", "<Gamepad>/dpad/right");
        Bind(gameplay, "QuickChatCancel", "<Keyboard>/x", "<Gamepad>/buttonEast");
        InputAction fast = gameplay.AddAction("FastForward");
        fast.AddCompositeBinding("ButtonWithOneModifier").With("Binding", "<Keyboard>/f").With("Modifier", "<Keyboard>/leftShift");
        fast.AddBinding("<Gamepad>/rightTrigger");

        Bind(ui, "PreviousCategory", "<Keyboard>/q", "<Gamepad>/leftShoulder");
        Bind(ui, "NextCategory", "<Keyboard>/e", "<Gamepad>/rightShoulder");
        Bind(ui, "PreviousSubCategory", "<Keyboard>/1", "<Gamepad>/leftTrigger");
        Bind(ui, "NextSubCategory", "<Keyboard>/3", "<Gamepad>/rightTrigger");
        Bind(ui, "PreviousStatCategory", "<Keyboard>/z", "<Gamepad>/dpad/left");
        Bind(ui, "NextStatCategory", "<Keyboard>/c", "<Gamepad>/dpad/right");
        Bind(ui, "Ready", "<Keyboard>/r", "<Gamepad>/buttonNorth");
        Bind(ui, "Invite", "<Keyboard>/i", "<Gamepad>/{Menu}");
        Bind(ui, "MatchmakingPreferences", "<Keyboard>/m", "<Gamepad>/buttonWest");
        Bind(ui, "LobbyCode", "<Keyboard>/l", "<Gamepad>/rightStickPress");
        Bind(ui, "SingleUpgradeRefund", "<Mouse>/rightButton", "<Gamepad>/buttonWest");
        Bind(ui, "Prestige", "<Keyboard>/p", "<Gamepad>/leftStickPress");
        Bind(ui, "ToggleLoreDisplay", "<Keyboard>/t", "<Gamepad>/select");
        Bind(ui, "Report", "<Keyboard>/f1", "<Gamepad>/buttonNorth");
        Bind(ui, "OpenPatchNotes", "<Keyboard>/n", "<Gamepad>/start");
        foreach (InputAction action in ui.actions) action.Enable();
        return asset;
    }

    private static void Bind(InputActionMap map, string action, string key, string button)
    {
        InputAction added = map.AddAction(action);
        added.AddBinding(key);
        added.AddBinding(button);
    }

    private static void Placeholder(string name, int width)
    {
        var texture = new Texture2D(width, 64, TextureFormat.RGBA32, false);
        Sprite.Create(texture, new Rect(0f, 0f, width, 64f), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect,
                      new Vector4(0f, 0f, 0f, 0f)).name = name;
    }

    /// <summary>
    /// The Controls panel: the keyboard layout on the left, the controller one on the right, and the
    /// PS5 one in its place, hidden. Each has a Prompts_Panel that holds the game's Action_Text.
    /// </summary>
    private static void BuildControls(RectTransform controls, TMP_FontAsset font)
    {
        string[] layouts = { "KeyboardLayout_Panel", "ControllerLayout_Panel", "PS5ControllerLayout_Panel" };
        for (int i = 0; i < layouts.Length; i++)
        {
            RectTransform layout = Child(layouts[i], controls, new Vector2(i == 0 ? 0f : 0.5f, 0f), new Vector2(i == 0 ? 0.5f : 1f, 1f),
                                        Vector2.zero, Vector2.zero);
            layout.gameObject.SetActive(i < 2);
            RectTransform prompts = Child("Prompts_Panel", layout, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                                         new Vector2(0f, -20f), new Vector2(700f, 760f));
            var text = Child("Action_Text", prompts, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(220f, -50f), new Vector2(400f, 60f))
                .gameObject.AddComponent<TextMeshProUGUI>();
            text.text = "Move";
            text.font = font;
            text.fontSize = 48f;
            text.enableAutoSizing = true;
        }
    }

    private static RectTransform Child(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, Vector2 size)
    {
        var rect = new GameObject(name).AddComponent<RectTransform>();
        rect.SetParent(parent, false);
        rect.anchorMin = anchorMin;
        rect.anchorMax = anchorMax;
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        return rect;
    }
}
