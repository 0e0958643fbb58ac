using System;
using UnityEngine.InputSystem;

namespace RebindControls
{
    /// <summary>
    /// A rebindable action. It holds its id, whether it is a pad binding, and how to read, compare
    /// with the default, and set its binding.
    /// </summary>
    internal sealed class Slot
    {
        public string Id;
        public bool Pad;
        public Func<string> Path;           // the current binding
        public Func<string> Default;        // the default binding
        public Action<string> Set;          // sets the binding
        public string Scope;

        /// <summary>
        /// A plain string comparison: two different spellings of the same control count as changed.
        /// Both delegates run on every read.
        /// </summary>
        public bool Changed => Path() != Default();
    }
}
