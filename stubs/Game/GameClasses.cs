// Stand-in for the game's own classes that the mods call: its Options screen (SettingsPanel), its
// UI navigator and the singleton base that holds it.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public enum InputDeviceType { Unknown, Keyboard, Gamepad, Xbox, PlayStation, SteamDeck }

public enum NavigationMode { Mouse, Keyboard, Gamepad }

public class SingletonPersistent<T> : MonoBehaviour where T : MonoBehaviour
{
    /// <summary>Set by the game when it loads the object.</summary>
    public static T Instance { get; set; }
}

/// <summary>What the game's navigator reports of the player's device, and its selection.</summary>
public sealed class UINavigator : SingletonPersistent<UINavigator>
{
    public InputDeviceType CurrentInputDeviceType { get; set; }
    public NavigationMode CurrentNavigationMode { get; set; }

    public void SetSelected(GameObject selected) => EventSystem.current.SetSelectedGameObject(selected);
}

/// <summary>The Options screen: a tab button and a panel each; a tab's click shows its panel alone.</summary>
public sealed class SettingsPanel : MonoBehaviour
{
    public sealed class SubPanel
    {
        public GameObject Panel;
        public GameObject Button;
    }

    public List<SubPanel> subPanels = new List<SubPanel>();

    public void Show(GameObject panel)
    {
        foreach (SubPanel sub in subPanels) sub.Panel.SetActive(sub.Panel == panel);
    }
}
