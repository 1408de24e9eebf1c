/*
 * Replaces the font of UI Text components: a postfix on the Text.font setter loads fonts from
 * font.bundle on first use and swaps a font named SourceHanSerif-Medium for the bundled
 * sqex-MonoSix.
 */
using HarmonyLib;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Text
{
    internal class FontReplacer
    {
        public static Font sqexMonoSix;
        public static Font SEALPSTN;

        private static AssetBundle bundle;
        private static bool initialized;

        public static void InitBundleFont()
        {

            // Returns early only when both fonts loaded; otherwise the file check below runs again
            // on each call.
            if (initialized && sqexMonoSix != null && SEALPSTN != null)
                return;


            if (bundle != null)
            {
                // Unload(false) frees the bundle but keeps assets already loaded from it, so the
                // fonts stay usable.
                bundle.Unload(false);
                bundle = null;
            }

            // Load bundle fresh
            string bundlePath = Path.Combine(BepInEx.Paths.PluginPath, AILIMIT.Plugin.ModFolder, "Font", "font.bundle");
            if (!File.Exists(bundlePath))
            {
                initialized = true;
                return;
            }

            bundle = AssetBundle.LoadFromFile(bundlePath);
            if (bundle != null)
            {
                sqexMonoSix = bundle.LoadAsset<Font>("sqex-MonoSix");
                SEALPSTN = bundle.LoadAsset<Font>("SE-ALPSTN__");


                bundle.Unload(false);
                bundle = null;
            }

            initialized = true;
        }


        [HarmonyPatch(typeof(UnityEngine.UI.Text), nameof(UnityEngine.UI.Text.font), MethodType.Setter)]
        public static class FontSetterPatch
        {
            private static void Postfix(UnityEngine.UI.Text __instance)
            {
                ReplaceFont(__instance);
            }

            private static void ReplaceFont(UnityEngine.UI.Text text)
            {
                if (text == null || text.font == null)
                    return;

                InitBundleFont();

                // Assigning re-enters this postfix through the setter; the new font fails these
                // checks, so it stops after one round.
                if (text.font.name == "SourceHanSerif-Medium" && sqexMonoSix != null && text.font != sqexMonoSix)
                {
                    text.font = sqexMonoSix;
                }
            }
        }
    }
}
