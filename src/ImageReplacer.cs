/*
 * Harmony postfixes on Image, SpriteRenderer and RawImage catch each sprite or texture assigned,
 * and each Image being enabled. They swap it for a PNG from the Images/Replacement folder whose
 * file name matches the cleaned object name. When saving is on, they dump what is displayed as PNG
 * into a folder per component type. Replacement lookups are cached by instance ID, misses
 * included, so the disk is checked once per object, and saved images are deduplicated by a short
 * SHA-1 of their PNG bytes. All state is static and shared by every patch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace AILIMIT
{
    internal class ImageReplacer
    {
        /// <summary>
        /// ModFolder is already built from Paths.PluginPath; Path.Combine keeps only the last
        /// rooted part, so this resolves to ModFolder/Images.
        /// </summary>
        private static string basePath = Path.Combine(Paths.PluginPath, Plugin.ModFolder, "Images");
        /// <summary>
        /// Content hashes already written; an identical image under another name is saved only
        /// once, under the first name seen.
        /// </summary>
        private static HashSet<string> savedFinalHashes = new HashSet<string>();

        // Caches to reuse replacement objects
        private static Dictionary<int, Sprite> replacementCacheSprites = new Dictionary<int, Sprite>();
        /// <summary>
        /// A null value means the lookup was done and no file was found; entries are never removed,
        /// so a replacement file added later is not seen while the game runs.
        /// </summary>
        private static Dictionary<int, Texture> replacementCacheTextures = new Dictionary<int, Texture>();

        public static bool EnableReplacement = true; // toggle replacement
        public static bool EnableSaving = false;     // toggle saving

        [HarmonyPatch(typeof(Image))]
        public class ImagePatches
        {
            [HarmonyPatch("set_sprite"), HarmonyPostfix]
            private static void SetSpritePost(Image __instance)
            {
                if (__instance.sprite == null) return;

                if (EnableReplacement)
                {
                    var replacedSprite = LoadReplacementSprite(__instance.sprite);
                    // Assigning re-runs this postfix for the replacement sprite, which is cached
                    // as having no replacement.
                    if (replacedSprite != null) __instance.sprite = replacedSprite;
                }

                // Reads the property again, so after a swap the replacement is saved; the nested
                // postfix has already saved it, and the hash check skips the repeat.
                if (EnableSaving)
                    ProcessAndSaveSprite(__instance.sprite, "Image");
            }

            /// <summary>
            /// Catches sprites already on the component when it is enabled that were not assigned
            /// through the patched setter.
            /// </summary>
            [HarmonyPatch("OnEnable"), HarmonyPostfix]
            private static void OnEnablePost(Image __instance)
            {
                if (__instance.sprite == null) return;

                if (EnableReplacement)
                {
                    var replacedSprite = LoadReplacementSprite(__instance.sprite);
                    // Goes through the patched setter, so SetSpritePost also runs for the new
                    // sprite.
                    if (replacedSprite != null) __instance.sprite = replacedSprite;
                }

                if (EnableSaving)
                    ProcessAndSaveSprite(__instance.sprite, "Image");
            }
        }

        [HarmonyPatch(typeof(SpriteRenderer))]
        public class SpriteRendererPatches
        {
            [HarmonyPatch("set_sprite"), HarmonyPostfix]
            private static void SetSpritePost(SpriteRenderer __instance)
            {
                if (__instance.sprite == null) return;

                if (EnableReplacement)
                {
                    var replacedSprite = LoadReplacementSprite(__instance.sprite);
                    if (replacedSprite != null) __instance.sprite = replacedSprite;
                }

                if (EnableSaving)
                    ProcessAndSaveSprite(__instance.sprite, "SpriteRenderer");
            }
        }

        [HarmonyPatch(typeof(RawImage))]
        public class RawImagePatches
        {
            [HarmonyPatch("set_texture"), HarmonyPostfix]
            private static void SetTexturePost(RawImage __instance)
            {
                if (__instance.texture == null) return;

                if (EnableReplacement)
                {
                    // Unlike sprites, the file is looked up by the RawImage's object name, not the
                    // texture's name.
                    var replacedTex = LoadReplacementTexture(__instance.texture, __instance.name);
                    if (replacedTex != null) __instance.texture = replacedTex;
                }

                if (EnableSaving)
                    ProcessAndSaveTexture(__instance.texture, "RawImage", __instance.name);
            }
        }

        private static void ProcessAndSaveSprite(Sprite sprite, string folder)
        {
            if (sprite == null || sprite.texture == null) return;

            try
            {
                // sprite.rect cuts the sprite's own area out of its texture, which may hold many
                // sprites.
                Texture2D subTexture = CreateReadableTexture(sprite.texture, sprite.rect);
                if (subTexture == null) return;

                byte[] pngData = ImageConversion.EncodeToPNG(subTexture);
                // Dedup is by content, not name: two different images with the same name both pass
                // this check, and the second overwrites the first file.
                string hash = ComputeHash(pngData);

                if (!savedFinalHashes.Contains(hash))
                {
                    string fileName = CleanName(sprite.name) + ".png";
                    SaveBytesToFile(pngData, folder, fileName);
                    savedFinalHashes.Add(hash);
                }

                UnityEngine.Object.Destroy(subTexture);
            }
            catch (Exception) { }
        }

        private static void ProcessAndSaveTexture(Texture texture, string folder, string name)
        {
            if (texture == null) return;

            try
            {
                Texture2D readableTexture = CreateReadableTexture(texture, new Rect(0, 0, texture.width, texture.height));
                if (readableTexture == null) return;

                byte[] pngData = ImageConversion.EncodeToPNG(readableTexture);
                string hash = ComputeHash(pngData);

                if (!savedFinalHashes.Contains(hash))
                {
                    string fileName = CleanName(name) + ".png";
                    SaveBytesToFile(pngData, folder, fileName);
                    savedFinalHashes.Add(hash);
                }

                UnityEngine.Object.Destroy(readableTexture);
            }
            catch { }
        }

        /// <summary>
        /// Returns the cached result when the sprite was seen before. Otherwise it loads
        /// Replacement/&lt;cleaned name&gt;.png once, builds a sprite from it and caches that
        /// sprite, or caches null when there is no file or loading throws.
        /// </summary>
        private static Sprite LoadReplacementSprite(Sprite original)
        {
            if (original == null || original.texture == null) return null;

            int instanceID = original.GetInstanceID();
            if (replacementCacheSprites.TryGetValue(instanceID, out Sprite cachedSprite))
                return cachedSprite;

            Sprite replacementSprite = null;
            try
            {
                string fileName = CleanName(original.name) + ".png";
                string filePath = Path.Combine(basePath, "Replacement", fileName);

                if (File.Exists(filePath))
                {
                    byte[] fileData = File.ReadAllBytes(filePath);
                    // The size is only a starting value; LoadImage resizes the texture to the
                    // PNG's dimensions, so the new sprite takes the file's size with a centred
                    // pivot.
                    Texture2D tex = new Texture2D((int)original.rect.width, (int)original.rect.height);
                    ImageConversion.LoadImage(tex, fileData);
                    tex.Apply();

                    replacementSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    // The new sprite has no name, so it would find Unnamed.png; it must not be
                    // replaced again.
                    replacementCacheSprites[replacementSprite.GetInstanceID()] = null;
                }
            }
            catch { }

            // Misses and failures are cached too, as null.
            replacementCacheSprites[instanceID] = replacementSprite;
            return replacementSprite;
        }

        private static Texture LoadReplacementTexture(Texture original, string name)
        {
            if (original == null) return null;

            int instanceID = original.GetInstanceID();
            if (replacementCacheTextures.TryGetValue(instanceID, out Texture cachedTex))
                return cachedTex;

            Texture replacementTex = null;
            try
            {
                string fileName = CleanName(name) + ".png";
                string filePath = Path.Combine(basePath, "Replacement", fileName);

                if (File.Exists(filePath))
                {
                    byte[] fileData = File.ReadAllBytes(filePath);
                    // Starting size only; LoadImage sets the final size from the PNG.
                    Texture2D tex = new Texture2D(original.width, original.height);
                    ImageConversion.LoadImage(tex, fileData);
                    tex.Apply();
                    replacementTex = tex;
                    // The file is chosen by the component's name, so the replacement, assigned
                    // in its turn, must not be replaced again.
                    replacementCacheTextures[tex.GetInstanceID()] = null;
                }
            }
            catch { }

            replacementCacheTextures[instanceID] = replacementTex;
            return replacementTex;
        }

        private static void SaveBytesToFile(byte[] data, string folder, string fileName)
        {
            string dir = Path.Combine(basePath, folder);
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, fileName), data);
        }

        /// <summary>
        /// Copies any texture, including one the CPU cannot read, into a new readable Texture2D
        /// holding only rectangle r.
        /// </summary>
        private static Texture2D CreateReadableTexture(Texture source, Rect r)
        {
            if (source == null || r.width <= 0 || r.height <= 0) return null;

            // Blit draws the whole source into a temporary render texture of the same size, which
            // ReadPixels can then read back.
            RenderTexture rt = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);
            Graphics.Blit(source, rt);

            // ReadPixels reads from the active render texture; the previous one is restored
            // afterwards so other rendering keeps its target.
            RenderTexture old = RenderTexture.active;
            RenderTexture.active = rt;

            Texture2D readable = new Texture2D((int)r.width, (int)r.height);
            // Copies rectangle r to the origin: for a 32x32 sprite at (64,128) in a 512x512 atlas,
            // pixels 64–95 by 128–159 become a 32x32 texture.
            readable.ReadPixels(r, 0, 0);
            readable.Apply();

            RenderTexture.active = old;
            RenderTexture.ReleaseTemporary(rt);

            return readable;
        }

        private static string ComputeHash(byte[] data)
        {
            using (var sha1 = SHA1.Create())
            {
                // SHA-1 gives 20 bytes, which is 40 hex digits once the dashes are removed; only
                // the first 10 digits are kept.
                return BitConverter.ToString(sha1.ComputeHash(data)).Replace("-", "").Substring(0, 10);
            }
        }

        private static string CleanName(string name)
        {
            // Null or empty names all map to Unnamed, so such images share one file name.
            if (string.IsNullOrEmpty(name)) return "Unnamed";
            // Each character invalid in a file name becomes an underscore, e.g. "ui:icon" becomes
            // "ui_icon" on Windows.
            foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name;
        }
    }
}
