using System;
using MelonLoader;
using UnityEngine;

namespace BrigadeModMenu
{
    /// <summary>
    /// Puts a mod's own MelonPreferences entries into the menu. The row's label is a delegate that
    /// reads <see cref="MelonPreferences_Entry.DisplayName"/> when the label is shown.
    /// </summary>
    public static class ModMenuCompat
    {
        /// <summary>
        /// By default the label is read each time the row is drawn, so a changed DisplayName shows
        /// without rebuilding the page.
        /// </summary>
        public static Page Entry(this Page page, MelonPreferences_Entry entry, Func<string> label = null)
        {
            // A null entry adds no row.
            return entry == null ? page : page.Entry(entry.Raw, label ?? (() => entry.DisplayName));
        }

        /// <summary>
        /// Adds every visible entry of a MelonLoader category and hides the category's own page
        /// (<see cref="Menu.HideCategory"/>).
        /// </summary>
        public static Page Category(this Page page, MelonPreferences_Category category)
        {
            if (category == null) return page;
            Menu.HideCategory(category.Identifier);
            // Each lambda captures its own loop variable, so every row reads the DisplayName of
            // its own entry.
            foreach (var entry in category.Entries)
                if (entry != null && !entry.IsHidden)
                    page.Entry(entry.Raw, () => entry.DisplayName);
            return page;
        }
    }
}
