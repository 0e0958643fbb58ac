// Stand-in for MelonLoader: the mod base class that it creates and calls, its logger, the
// attribute that names a mod's type, and the MelonPreferences classes that mods read.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MelonLoader
{
    /// <summary>Names the mod's type in its assembly; the host creates that type.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
        }

        public Type SystemType { get; }
        public string Name { get; }
    }

    /// <summary>A mod: the host calls OnInitializeMelon once, then OnUpdate every frame.</summary>
    public abstract class MelonMod
    {
        protected MelonMod()
        {
            var info = GetType().Assembly.GetCustomAttribute<MelonInfoAttribute>();
            LoggerInstance = new MelonLogger.Instance(info?.Name ?? GetType().Name);
        }

        public MelonLogger.Instance LoggerInstance { get; }

        public virtual void OnInitializeMelon() { }

        public virtual void OnUpdate() { }
    }

    public static class MelonLogger
    {
        /// <summary>A mod's logger: each call prints one line, behind the mod's name.</summary>
        public sealed class Instance
        {
            private readonly string _name;

            public Instance(string name) { _name = name; }

            public void Msg(string text) => Console.WriteLine($"[{_name}] {text}");
            public void Warning(string text) => Console.WriteLine($"[{_name}] [Warning] {text}");
            public void Error(string text) => Console.WriteLine($"[{_name}] [Error] {text}");
        }
    }

    public class MelonPreferences_Category
    {
        public string Identifier { get; set; }
        public List<MelonPreferences_Entry> Entries { get; } = new List<MelonPreferences_Entry>();
    }

    public class MelonPreferences_Entry
    {
        public string DisplayName { get; set; }
        public bool IsHidden { get; set; }
        /// <summary>The entry's value.</summary>
        public IConvertible Raw { get; set; }
    }
}
