using System.IO;
using AdminToolkit.Example;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Config;
using Vintagestory.Server;
using Xunit;

// the stand-in's data folder and the mod's role table are static: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdminToolkit.Tests
{
    /// <summary>
    /// Starts the mod as the example does, in a new data folder, with optional settings and rules files.
    /// </summary>
    internal static class TestServer
    {
        internal static ServerMain Start(string config = null, string rules = null)
        {
            // Each start gets a fresh folder, so settings, rules and backups from other tests do
            // not leak in.
            string folder = Directory.CreateTempSubdirectory().FullName;
            if (config != null)
                Write(Path.Combine(folder, "ModConfig", "admintoolkit.json"), config);
            if (rules != null)
                Write(Path.Combine(folder, "Rules", "rules_en.txt"), rules);
            return Program.Start(folder);
        }

        internal static JObject SavedConfig()
        {
            // GamePaths.DataPath is static and set by the latest Start, so this reads the file of
            // the last server started.
            return JObject.Parse(File.ReadAllText(Path.Combine(GamePaths.ModConfig, "admintoolkit.json")));
        }

        private static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }
    }
}
