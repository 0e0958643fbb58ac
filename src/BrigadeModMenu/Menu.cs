using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrigadeModMenu
{
    /// <summary>
    /// The menu's hold on the game's Options screen.
    /// </summary>
    public static class Menu
    {
        /// <summary>The MelonPreferences categories that get no page of their own.</summary>
        internal static readonly HashSet<string> HiddenCategories = new HashSet<string>();

        /// <summary>
        /// In an open Options screen, clicks the game's own tab of the sub-panel whose name contains
        /// name. False where there is none.
        /// </summary>
        public static bool OpenTab(string name)
        {
            foreach (SettingsPanel settings in Object.FindObjectsOfType<SettingsPanel>())
            {
                foreach (var sub in settings.subPanels)
                {
                    Button tab = sub?.Button?.GetComponent<Button>();
                    if (sub?.Panel == null || tab == null || !sub.Panel.name.Contains(name)) continue;
                    tab.onClick.Invoke();
                    return true;
                }
            }
            return false;
        }

        /// <summary>Keeps a MelonPreferences category off the menu's own pages.</summary>
        public static void HideCategory(string id) => HiddenCategories.Add(id);
    }
}
