using System;
using System.Collections.Generic;

namespace BrigadeModMenu
{
    /// <summary>
    /// One page of the menu: its rows, in the order they were added.
    /// </summary>
    public sealed class Page
    {
        internal readonly List<(IConvertible Value, Func<string> Label)> Rows = new List<(IConvertible, Func<string>)>();

        /// <summary>
        /// Adds a row for a value under a label read each time it is shown. It takes an entry's Raw
        /// value, not the entry, so that page.Entry(entry, label) reaches ModMenuCompat.Entry.
        /// </summary>
        public Page Entry(IConvertible value, Func<string> label)
        {
            Rows.Add((value, label));
            return this;
        }
    }
}
