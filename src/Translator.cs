using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// This mod's view of the translation mod. Nothing references the translation mod's DLL. The
/// translation is found at runtime by scanning loaded assemblies for its Lang. While it is absent,
/// everything here is a no-op, and <see cref="T"/> returns its input unchanged.
/// </summary>
internal static class Translator
{
    // No back-link to the registering mod: this file does not know which mod it serves.
    private static Func<string, string> _t;
    private static Func<int> _version;
    private static float _nextLook;
    private static bool _found;

    /// <summary>
    /// Once both members are found the delegates are kept for good. While they are missing, a fresh
    /// scan runs at most every 5 seconds, so calling T every frame usually costs only a time
    /// comparison.
    /// </summary>
    private static bool Find()
    {
        if (_found) return true;
        // Unscaled time keeps the retry clock running while the game is paused with a time scale
        // of zero.
        float now = Time.unscaledTime;
        if (now < _nextLook) return false;    // the translation mod may load any time after this one
        _nextLook = now + 5f;
        try
        {
            Type lang = null;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                if (assembly.GetName().Name == "BrigadeModMenu") { lang = assembly.GetType("BrigadeModMenu.Lang"); break; }
            // The exact (string) signature is asked for, so another overload of T cannot make the
            // lookup ambiguous.
            var t = lang?.GetMethod("T", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            var version = lang?.GetProperty("Version", BindingFlags.Public | BindingFlags.Static)?.GetGetMethod();
            // T and Version are both required. If either is missing, nothing is cached and the
            // scan repeats later.
            if (t == null || version == null) return false;
            _t = (Func<string, string>)Delegate.CreateDelegate(typeof(Func<string, string>), t);
            _version = (Func<int>)Delegate.CreateDelegate(typeof(Func<int>), version);
            _found = true;                    // never cleared: it does not unload
        }
        catch { }
        return _found;
    }

    /// <summary>The menu's text, translated; unchanged while no translation is loaded. Never throws.</summary>
    public static string T(string english)
    {
        if (string.IsNullOrEmpty(english) || !Find()) return english;
        try { return _t(english); } catch { return english; }
    }

    /// <summary>
    /// Formats translated text. If the translated pattern does not fit the arguments, the English
    /// pattern is used instead.
    /// </summary>
    public static string FormatText(string englishPattern, params object[] args)
    {
        // A translated pattern naming more arguments than given, such as "{1}" with one argument,
        // throws FormatException here.
        try { return string.Format(T(englishPattern), args); }
        catch (FormatException) { return string.Format(englishPattern, args); }
    }

    /// <summary>
    /// The translation's version. This is zero when no translation is loaded or when it has no
    /// version.
    /// </summary>
    public static int Version
    {
        get
        {
            if (!Find()) return 0;
            try { return _version(); } catch { return 0; }
        }
    }
}
