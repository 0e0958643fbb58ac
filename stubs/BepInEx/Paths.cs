// Stand-in for BepInEx's Paths: only the config folder, which the host sets.
namespace BepInEx
{
    public static class Paths
    {
        /// <summary>The folder that holds the mods' settings files.</summary>
        public static string ConfigPath { get; set; }
    }
}
