using System;
using System.IO;
using BepInEx;

namespace Example
{
    /// <summary>
    /// Starts the game's stand-in with RebindControls loaded, then reads host events from standard
    /// input, one a line. The first argument is the config folder; without one a new one is made.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Paths.ConfigPath = args.Length > 0 ? args[0] : Directory.CreateTempSubdirectory("RebindControls").FullName;
            Directory.CreateDirectory(Paths.ConfigPath);
            Console.WriteLine("config folder: " + Paths.ConfigPath);
            var host = new Host(Console.Out);
            host.Start();
            for (string line; (line = Console.ReadLine()) != null;) host.Run(line);
        }
    }
}
