// Stand-in for TextMeshPro: text components with the fields the mods set, a plain measure of
// text, and font assets that know their characters.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, MidlineLeft, BottomLeft, Center }

    public enum TextWrappingModes { NoWrap, Normal }

    public enum TextOverflowModes { Overflow, Ellipsis }

    public sealed class TMP_FontAsset : Object
    {
        private readonly HashSet<char> _characters;

        public TMP_FontAsset(string name, string characters)
        {
            this.name = name;
            _characters = new HashSet<char>(characters);
        }

        /// <summary>Whether the font has every character of text; control characters need none.</summary>
        public bool HasCharacters(string text)
        {
            foreach (char c in text)
                if (c >= ' ' && !_characters.Contains(c)) return false;
            return true;
        }
    }

    public class TMP_Text : Graphic
    {
        public string text;
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public bool enableAutoSizing;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode;
        public TextAlignmentOptions alignment;

        /// <summary>The size text takes on one line: half the font size a character.</summary>
        public Vector2 GetPreferredValues(string text) => new Vector2(text.Length * fontSize * 0.5f, fontSize * 1.2f);
    }

    public class TextMeshProUGUI : TMP_Text { }
}
