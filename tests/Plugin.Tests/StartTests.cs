/*
 * Checks the start-up log and the Harmony patch on Text.text in the process-wide loaded plugin. It
 * also starts game processes with part of the native library removed and checks what gets logged.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine.UI;
using Xunit;

namespace Plugin.Tests
{
    [Collection("Loaded plugin")]
    public class StartTests
    {
        private readonly LoadedPlugin plugin;

        public StartTests(LoadedPlugin plugin) => this.plugin = plugin;

        [Fact]
        public void LoadsTheNativeLibraryAndPatchesTheTextSetter()
        {
            Assert.Contains("✓ DLL loaded successfully!", plugin.Log);
            Assert.Contains("=== NativeLoader.Load() completed successfully ===", plugin.Log);
            // Exactly one prefix, Text_SetText_Prefix, is expected on the setter.
            var patches = Harmony.GetPatchInfo(AccessTools.PropertySetter(typeof(Text), nameof(Text.text)));
            Assert.Equal(new[] { "Text_SetText_Prefix" }, patches.Prefixes.Select(p => p.PatchMethod.Name));
        }

        [Theory]
        [InlineData("x64", "Architecture directory not found: ")]
        [InlineData("x64/TextReshaping.dll", "TextReshaping.dll not found at: ")]
        public void MissingNativeLibraryIsLoggedAndThrown(string missing, string logged)
        {
            using var game = new GameFolder();
            string path = Path.Combine(game.ModFolder, missing);
            // The x64 case removes a folder and the other case removes a file, so each is deleted
            // with the matching call.
            if (Directory.Exists(path)) Directory.Delete(path, true); else File.Delete(path);

            string output = game.Run();

            // The logged message ends with the full path that is missing.
            Assert.Contains(logged + path, output);
            Assert.Contains("=== NativeLoader.Load() FAILED ===", output);
            // The exception propagates out of the plugin's Load to the chainloader's catch, which
            // names the plugin from its BepInPlugin attribute.
            Assert.Contains("Error loading [Alvevan AILIMIT]: System.Exception", output);
        }
    }
}
