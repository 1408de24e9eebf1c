using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Plugin.Tests
{
    /// <summary>The plugin loaded once in this process, as the chainloader loads it, from a game
    /// folder whose font bundle names sqex-MonoSix.</summary>
    public sealed class LoadedPlugin : IDisposable
    {
        private readonly GameFolder game = new GameFolder();

        public LoadedPlugin()
        {
            game.Write("BepInEx/plugins/TortaTo/Font/font.bundle", "sqex-MonoSix\n");
            var console = Console.Out;
            var log = new StringWriter();
            // Console output is captured only while the plugins load, and the finally block
            // restores it even when loading throws.
            Console.SetOut(log);
            try
            {
                Program.LoadPlugins(Path.Combine(game.Path, "BepInEx", "plugins"));
            }
            finally
            {
                Console.SetOut(console);
            }
            Log = log.ToString();
            // Single throws unless exactly one loaded assembly is named Plugin.
            Assembly = AppDomain.CurrentDomain.GetAssemblies().Single(a => a.GetName().Name == "Plugin");
        }

        public string Log { get; }
        public Assembly Assembly { get; }
        public string ModFolder => game.ModFolder;

        public void Dispose() => game.Dispose();
    }

    /// <summary>
    /// xUnit makes one LoadedPlugin for every class in this collection, runs those classes one
    /// after another and disposes the fixture at the end.
    /// </summary>
    [CollectionDefinition("Loaded plugin")]
    public class LoadedPluginCollection : ICollectionFixture<LoadedPlugin> { }
}
