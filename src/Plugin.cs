/*
 * BepInEx IL2CPP entry point: Load stores the logger for the other classes, loads the native text
 * library, checks that the DLL exists under ModFolder, and only then applies the Harmony patches;
 * each step depends on the one before.
 */
using AILIMIT.Properties;
using BepInEx;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using System;
using System.IO;
using static AILIMIT.RTLPatches;

namespace AILIMIT
{
    [BepInPlugin(AssemblyInfo.PLUGIN_GUID, AssemblyInfo.PLUGIN_NAME, AssemblyInfo.PLUGIN_VERSION)]
    public class Plugin : BasePlugin
    {
        private static readonly Harmony Harmony = new Harmony("ALVEVAN");
        /// <summary>
        /// Static copy of the instance logger so static classes can log; new hides the inherited
        /// Log.
        /// </summary>
        internal static new ManualLogSource Log;
        public static string ModFolder => Path.Combine(Paths.PluginPath, "TortaTo");
        public override void Load()
        {
            // Must come first: NativeLoader and every later step log through this field.
            Log = base.Log;

            // Print the logo
            Log.LogWarning(@"
 
 ███████╗████████╗██████╗ ██████╗ ██████╗ ███████╗ █████╗ ███╗   ███╗
 ██╔════╝╚══██╔══╝██╔══██╗██╔══██╗██╔══██╗██╔════╝██╔══██╗████╗ ████║
 █████╗     ██║   ██████╔╝██║  ██║██████╔╝█████╗  ███████║██╔████╔██║
 ██╔══╝     ██║   ██╔══██╗██║  ██║██╔══██╗██╔══╝  ██╔══██║██║╚██╔╝██║
 ███████╗   ██║   ██║  ██║██████╔╝██║  ██║███████╗██║  ██║██║ ╚═╝ ██║
 ╚══════╝   ╚═╝   ╚═╝  ╚═╝╚═════╝ ╚═╝  ╚═╝╚══════╝╚═╝  ╚═╝╚═╝     ╚═╝
 ╔══════════════════════════════════════════════════════════════╗
 ║ This game has been localized into Arabic by the AlveVan     ║
 ║ Team. All rights are reserved to them.                       ║
 ║ More information: https://team.example/                      ║
 ╚══════════════════════════════════════════════════════════════╝
 ");

            // Throws on failure, leaving Load before the check and patches below.
            NativeLoader.Load();

            string arch = Environment.Is64BitProcess ? "x64" : "x86";
            string path = Path.Combine(Paths.PluginPath, ModFolder, arch, "TextReshaping.dll");

            if (!File.Exists(path))
            {
                Log.LogError($"[Error] TextReshaping.dll is missing for {arch}!");
                // Exits the whole game process, not just this plugin.
                Environment.Exit(1);
            }

            Harmony.PatchAll();
            // UnityTextTranslatorPatch is applied separately from PatchAll through its own class
            // processor.
            Harmony.CreateClassProcessor(typeof(UnityTextTranslatorPatch)).Patch();


        }
    }
}
