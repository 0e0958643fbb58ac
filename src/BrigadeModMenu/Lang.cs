using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using TMPro;
using UnityEngine;

namespace BrigadeModMenu
{
    /// <summary>
    /// Translates the menu's English text. The table is read from BrigadeModMenu.Translation.txt in
    /// the config folder, lines of English=Translated with # comments, on first use and again when
    /// the file's write time changes.
    /// </summary>
    public static class Lang
    {
        private static Dictionary<string, string> _table = new Dictionary<string, string>();
        private static DateTime _readStamp;
        private static float _nextLook;
        private static int _version;

        private static string FilePath => Path.Combine(Paths.ConfigPath, "BrigadeModMenu.Translation.txt");

        /// <summary>Goes up each time a table is read, so a page can tell when to redraw.</summary>
        public static int Version
        {
            get
            {
                Refresh();
                return _version;
            }
        }

        /// <summary>The translation of english, or english itself where there is none.</summary>
        public static string T(string english)
        {
            if (string.IsNullOrEmpty(english)) return english;
            Refresh();
            return _table.TryGetValue(english, out string translated) ? translated : english;
        }

        /// <summary>
        /// Formats the translated pattern; the English one where the translation does not fit the
        /// arguments.
        /// </summary>
        public static string F(string pattern, params object[] args)
        {
            try { return string.Format(T(pattern), args); }
            catch (FormatException) { return string.Format(pattern, args); }
        }

        /// <summary>
        /// Gives every text under root whose font lacks a character of it a loaded font that has them
        /// all. The others are left alone.
        /// </summary>
        public static void FitFonts(Transform root)
        {
            TMP_FontAsset[] fonts = null;
            foreach (TMP_Text text in root.GetComponentsInChildren<TMP_Text>(true))
            {
                if (string.IsNullOrEmpty(text.text) || text.font == null || text.font.HasCharacters(text.text)) continue;
                fonts ??= Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
                foreach (TMP_FontAsset font in fonts)
                {
                    if (!font.HasCharacters(text.text)) continue;
                    text.font = font;
                    break;
                }
            }
        }

        // The file is looked at on first use, then at most every 3 seconds of unscaled time, and read
        // again only when its write time has changed.
        private static void Refresh()
        {
            if (Time.unscaledTime < _nextLook) return;
            _nextLook = Time.unscaledTime + 3f;
            try
            {
                DateTime stamp = File.Exists(FilePath) ? File.GetLastWriteTimeUtc(FilePath) : default;
                if (stamp == _readStamp) return;
                var table = new Dictionary<string, string>();
                if (stamp != default)
                {
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int eq = line.IndexOf('=');
                        if (eq <= 0 || line.StartsWith("#")) continue;
                        table[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                }
                _table = table;
                _readStamp = stamp;
                _version++;
            }
            // Being written just now: tried again on the next look.
            catch (IOException) { }
        }
    }
}
