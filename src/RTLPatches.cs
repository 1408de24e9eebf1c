/*
 * Rewrites the string assigned to any UnityEngine.UI.Text with a right-to-left translation, using
 * Key=Value pairs from Config_Translation.txt in the plugin's Translation folder. A Harmony prefix
 * on the text setter calls TryTranslate, which loads the shared static dictionary on first use. It
 * then tries a whole-string match and, failing that, several split forms. Translated pieces pass
 * through AssemblyLoader.Process and Reverse.Process; whole-string matches are also split into
 * lines, word-wrapped by RTLWordWrap when the Text wraps, and reordered. Only after a successful
 * translation is the Text's hierarchy path, built by GetGameObjectPath, checked against fragment
 * lists that flip left alignment to right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using HarmonyLib;
using BepInEx;
using System.Text.RegularExpressions;
using BepInEx.Unity.IL2CPP;
using UnityEngine.UI;
using Il2CppInterop.Runtime;

namespace AILIMIT
{
    internal class RTLPatches
    {
        public static class UnityTextTranslatorPatch
        {
            /// <summary>
            /// Same file name and folder that TextAssetExtractor writes to, so the dumped file is
            /// the one read here.
            /// </summary>
            private const string TranslationFileName = "Config_Translation.txt";
            /// <summary>
            /// Null until the first load attempt; after that it is never null, though it may be
            /// empty.
            /// </summary>
            private static Dictionary<string, string> _translations;
            private static bool _isLoaded = false;
            /// <summary>
            /// Every branch sets _isLoaded, so the file is read at most once and a missing or
            /// unreadable file is never retried. If the first Text assignment happens before the
            /// dumper has created the file, translation stays off until the process restarts.
            /// </summary>
            private static void EnsureTranslationsLoaded()
            {
                if (_isLoaded) return;

                var pluginFolder = Path.Combine(BepInEx.Paths.PluginPath, Plugin.ModFolder);
                var translationPath = Path.Combine(pluginFolder, "Translation", TranslationFileName);
                if (!File.Exists(translationPath))
                {
                    Plugin.Log.LogInfo($"[UI Text Translator] Translation file not found. Unity Text patches will be inactive.");

                    _translations = new Dictionary<string, string>();
                    _isLoaded = true;
                    return;
                }

                try
                {
                    Plugin.Log.LogInfo($"[UI Text Translator] Loading translations from: {translationPath}");
                    // Any exception from reading or parsing lands in the catch below, which falls
                    // back to an empty dictionary.
                    _translations = LoadTranslations(translationPath);
                    Plugin.Log.LogInfo($"[UI Text Translator] Loaded {_translations.Count} translations. Unity Text patches active.");
                    _isLoaded = true;
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogError($"[UI Text Translator] Failed to load translations: {ex.Message}");
                    _translations = new Dictionary<string, string>();
                    _isLoaded = true;
                }
            }

            /// <summary>
            /// Harmony applies this class to the setter of Text.text. The prefix receives the
            /// incoming string by ref, so rewriting value changes what the setter stores.
            /// </summary>
            [HarmonyPatch(typeof(UnityEngine.UI.Text), "text", MethodType.Setter)]
            private class Patch_TMP_Text_SetText
            {
                /// <summary>
                /// Entries follow the same all-fragments rule as rightAlignedPaths; a translated
                /// Text whose path matches one keeps its alignment as it is.
                /// </summary>
                private static readonly List<string[]> excludedPaths = new List<string[]>();


                /// <summary>
                /// Each array is a set of name fragments that must all appear somewhere in the
                /// slash-joined path, in any order and ignoring case. They are substring tests, so
                /// "Text" also matches "ContentText1".
                /// </summary>
                private static readonly List<string[]> rightAlignedPaths = new List<string[]>() {
                    new[] { "ViewManager", "LoadingView(Clone)", "Description" }, // the loading dialogs
                    new[] { "FrameDescription", "Text" }, // descriptions in the Recruit dialog
                    new[] { "frameDescription", "Text" },// description of mod when its selected
                    new[] { "InfoItem", "ContentLayout", "FrameTile", "EffectScrollView", "DescriptText" },// items effect in story (left aligment becasue the parent has left aligment)
                    new[] { "ViewManager", "FunctionView(Clone)", "Item", "MemoryRoot", "MemoryText" },//the amount of memory progress bar
                    new[] { "FrameTile", "EffectsGroup", "EffectLi", "Text" },//People Info
                    new[] { "UpgradeView(Clone)", "frameShopCost", "Title" },//the amount of memory in upgrade menu
                    new[] { "ViewManager", "FunctionView(Clone)", "Role", "SealInfoRoot", "ProInfoRoot", "Base", "EffectsGroup", "EffectLi", "Text" },//Role Info in Score drakness sleep
                    new[] { "ViewManager", "TransferView(Clone)", "ItemRoot", "LevelPanel", "List", "TransferItem(Clone)", "Text" },// Innovation items names 
                    new[] { "ViewManager", "TransferView(Clone)", "InfoBox", "Content", "DescriptionGroup", "DescriptText" },//Innovation items descriptions
                    new[] { "InfoBox", "Content", "SelectedName" },
                    new[] { "ViewManager", "HUDView(Clone)", "PreciseUIGroup", "TutorialSide", "UIRoot", "TutorialSideSmall", "ImageText" },
                    new[] { "ViewManager", "HUDView(Clone)", "PreciseUIGroup", "TutorialSide", "UIRoot", "TutorialSide", "Title"},
                    new[] { "ViewManager", "HUDView(Clone)", "HUD_TutorialView", "ContentImageText" },
                    new[] { "ViewManager", "HUDView(Clone)", "HUD_TutorialView", "Title" },
                    new[] { "ViewManager", "HUDView(Clone)", "PreciseUIGroup", "ItemGetCanvas", "UIRoot", "PickUpTipsFirst(Clone)", "Description" },
                    new[] { "ViewManager", "PaperView(Clone)", "BG", "ContentText1", "GameObject" }
                };



                /// <summary>
                /// Order matters: translation runs first, and only a translated string goes on to
                /// the exclusion and alignment checks, so untranslated text keeps its layout.
                /// </summary>
                [HarmonyPrefix]
                private static void Text_SetText_Prefix(UnityEngine.UI.Text __instance, ref string value)
                {
                    if (__instance == null) return;

                    var path = GetGameObjectPath(__instance.gameObject);

                    if (!TryTranslate(__instance, ref value)) return;
                    foreach (var parts in excludedPaths)
                    {
                        bool allMatch = true;

                        foreach (var part in parts)
                        {
                            if (path.IndexOf(part, StringComparison.OrdinalIgnoreCase) < 0)
                            {
                                allMatch = false;
                                break;
                            }
                        }

                        if (allMatch) return;
                    }

                    // The first entry whose fragments all match decides; later entries are not
                    // checked.
                    foreach (var parts in rightAlignedPaths)
                    {
                        bool allMatch = true;

                        foreach (var part in parts)
                        {
                            // Example: path
                            // "ViewManager/TransferView(Clone)/InfoBox/Content/SelectedName"
                            // contains InfoBox, Content and SelectedName, so it matches that entry
                            // even though TransferView is not listed.
                            if (path.IndexOf(part, StringComparison.OrdinalIgnoreCase) < 0)
                            {
                                allMatch = false;
                                break;
                            }
                        }

                        if (allMatch)
                        {
                            // Only the two left anchors are mapped: UpperLeft becomes UpperRight
                            // and MiddleLeft becomes MiddleRight. Any other alignment, such as
                            // LowerLeft or centred, is left untouched, and either way the loop
                            // ends after this match.
                            if (__instance.alignment == TextAnchor.UpperLeft)
                            {
                                __instance.alignment = TextAnchor.UpperRight;
                            }


                            if (__instance.alignment == TextAnchor.MiddleLeft)
                            {
                                __instance.alignment = TextAnchor.MiddleRight;
                                return;
                            }
                            break;
                        }
                    }


                }
            }
            /// <summary>
            /// Tries, in order, a whole-string match, a split at the first dash, a split at three
            /// spaces and a leading-dash item. Returns true only when value was rewritten; on
            /// false, value holds the string it came in with.
            /// </summary>
            private static bool TryTranslate(UnityEngine.UI.Text __instance, ref string value)
            {
                
                // Triggers the one-time load, so the first Text assignment of the session pays for
                // reading the file.
                EnsureTranslationsLoaded();

                // An empty dictionary means the file was missing, had no usable entries or failed
                // to load.
                if (_translations == null || _translations.Count == 0)
                    return false;

                if (string.IsNullOrEmpty(value))
                    return false;
                string originalValue = value;
                string colorTagPrefix = null;
                string colorTagSuffix = null;
                // A string wrapped in one color tag is looked up by its inner text, and the prefix
                // runs to the first '>'. Example: "<color=#FFD700>Gold</color>" gives prefix
                // "<color=#FFD700>" and key "Gold". Any further tags inside stay part of the key.
                if (value.StartsWith("<color", StringComparison.OrdinalIgnoreCase) &&
                    value.EndsWith("</color>", StringComparison.OrdinalIgnoreCase))
                {
                    int colorTagStart = value.IndexOf('>');
                    int colorTagEnd = value.LastIndexOf("</color>", StringComparison.OrdinalIgnoreCase);

                    if (colorTagStart > 0 && colorTagEnd > colorTagStart)
                    {
                        colorTagPrefix = value.Substring(0, colorTagStart + 1); // <color=#...>
                        colorTagSuffix = "</color>";

                        // just the text inside the tags
                        value = value.Substring(colorTagStart + 1, colorTagEnd - (colorTagStart + 1));
                    }
                }




                // --- Handle full string match ---
                if (_translations.TryGetValue(value, out var translated))
                {
                    // Real newlines become "$n" markers so they survive the flattening below,
                    // where every remaining CR or LF turns into a space. A translation that itself
                    // contains the text "$n" is split there as well.
                    translated = translated.Replace("\n", "$n");
                    translated = AssemblyLoader.Process(translated);
                    translated = Reverse.Process(translated);
                    // Trim and space-collapsing run on the whole string; each segment is trimmed
                    // again below.
                    string cleaned = translated.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ").Trim();

                    // Normalize multiple spaces into one
                    while (cleaned.Contains("  "))
                        cleaned = cleaned.Replace("  ", " ");

                    // Now split based on line break markers
                    string[] originalLines = cleaned.Split(new[] { "$n" }, StringSplitOptions.None);

                    var lines = new List<string>();

                    foreach (var line in originalLines)
                    {
                        var trimmed = line.Trim();

                        // Empty segments become blank lines, so "A$n$nB" keeps an empty line
                        // between A and B.
                        if (string.IsNullOrEmpty(trimmed))
                        {
                            lines.Add("");
                            continue;
                        }


                        
                        // A Text set to Overflow gets each segment as one line; a wrapping Text
                        // gets RTLWordWrap, which may insert newlines of its own.
                        if (__instance.horizontalOverflow == HorizontalWrapMode.Overflow)
                        {
                            lines.Add(trimmed);
                        }
                        else
                        {
                            lines.Add(RTLWordWrap.Apply(__instance, trimmed));
                        }
                    }

                    // Segment order is reversed, so segments A, B, C become "C\nB\nA". Lines that
                    // RTLWordWrap produced inside one segment stay in the order it returned them.
                    lines.Reverse();
                    var result = string.Join("\n", lines);
                    // The tag is put back around the whole multi-line result, not around each
                    // line.
                    if (colorTagPrefix != null && colorTagSuffix != null)
                    {
                        result = colorTagPrefix + result + colorTagSuffix;
                    }

                    value = result;
                    return true;
                }


                // If colored, do not attempt substring replacement (the tag may be involved)
                if (colorTagPrefix != null)
                {
                    // nothing to translate safely; keep original to avoid breaking rich-text
                    value = originalValue;
                    return false; // leave as-is
                }

                // Splits only at the first dash, so in "a-b-c" the right side is "b-c". Each half
                // is translated on its own, and the dash is always rewritten as " - " with spaces
                // around it. A leading dash marks an item, handled below.
                if (value.IndexOf('-') > 0)
                {
                    var parts = value.Split(new[] { '-' }, 2);
                    if (parts.Length == 2)
                    {
                        string left = parts[0].Trim();
                        string right = parts[1].Trim();
                        bool changed = false;

                        // Halves are looked up separately and, unlike whole matches, are neither
                        // split into lines nor wrapped.
                        if (_translations.TryGetValue(left, out var l))
                        {
                            l = AssemblyLoader.Process(l);
                            l = Reverse.Process(l);
                            left = l;
                            changed = true;
                        }
                        if (_translations.TryGetValue(right, out var r))
                        {
                            r = AssemblyLoader.Process(r);
                            r = Reverse.Process(r);
                            right = r;
                            changed = true;
                        }
                        // Example: "Sword-Level 2" with only "Sword" in the file becomes the
                        // processed "Sword" translation followed by " - Level 2". When neither
                        // half is known, the string falls through to the three-space test.
                        if (changed)
                        {
                            value = left + " - " + right;
                            return true;
                        }
                    }

                }
                // --- Handle partial translations ---
                
                var m = Regex.Match(value, @"^(.*?) {3}(.+)$");
                // The lazy first group stops at the first run of three spaces, so "Attack   12"
                // gives key "Attack" and value "12"; with four spaces, the extra one goes to the
                // second group and is trimmed. "." does not match a newline, so multi-line strings
                // never match.
                if (m.Success)
                {
                    string keyPart = m.Groups[1].Value.Trim();
                    string valuePart = m.Groups[2].Value.Trim();
                    
                    bool changed = false;

                    if (_translations.TryGetValue(keyPart, out var k))
                    {
                        k = AssemblyLoader.Process(k);
                        k = Reverse.Process(k);
                        keyPart = k;
                        changed = true;
                    }
                    if (_translations.TryGetValue(valuePart, out var v))
                    {
                        v = AssemblyLoader.Process(v);
                        v = Reverse.Process(v);
                        valuePart = v;
                        changed = true;
                    }

                    if (changed)
                    {
                        // Rejoined with exactly three spaces, whatever spacing the input had.
                        value = keyPart + "   " + valuePart;
                        return true;
                    }


                }
                // Example: "- Fire" with "Fire" in the file becomes "-" directly followed by the
                // processed translation; the space after the dash is not kept.
                if (value.StartsWith("-", StringComparison.Ordinal))
                {
                    string rest = value.Substring(1).Trim();
                    if (!string.IsNullOrEmpty(rest) && _translations.TryGetValue(rest, out var t))
                    {
                        t = AssemblyLoader.Process(t);
                        t = Reverse.Process(t);
                        value = "-" + t;
                        return true;
                    }

                }



                // Nothing matched: value is unchanged, and the prefix skips the alignment checks.
                return false;
            }

            /// <summary>
            /// Lines are Key=Value, split at the first '=' only, so a key can never contain '='.
            /// Blank lines and lines starting with '#' are skipped. Literal \n becomes a newline and
            /// literal \t a tab on both sides.
            /// </summary>
            private static Dictionary<string, string> LoadTranslations(string path)
            {
                var dict = new Dictionary<string, string>();

                // Reads the whole file at once; a read error propagates to the catch in
                // EnsureTranslationsLoaded.
                var lines = File.ReadAllLines(path, System.Text.Encoding.UTF8);
                foreach (var line in lines)
                {
                    // Only a '#' in the first column marks a comment, so a key beginning with '#'
                    // can never be loaded.
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#"))
                        continue;

                    var parts = line.Split(new[] { '=' }, 2);
                    if (parts.Length == 2)
                    {
                        // Both sides are trimmed before unescaping, so a Text value with leading
                        // or trailing spaces misses the whole-string lookup.
                        string key = parts[0].Trim().Replace("\\n", "\n").Replace("\\t", "\t");
                        string val = parts[1].Trim().Replace("\\n", "\n").Replace("\\t", "\t");

                        // Identity entries (value still equal to key, as the dumper writes them,
                        // "a=b=a=b" for a text holding '=') are dropped, so untranslated lines
                        // never count as translations. On duplicate keys, the first entry wins.
                        string half = line.Substring(0, line.Length / 2);
                        // The half test uses the raw line, spaces included: "ab = ab" has 7
                        // characters and half "ab ", so it fails. Key and val are both "ab",
                        // though, so the entry is still dropped.
                        if (!string.IsNullOrEmpty(key) && key != val && line != $"{half}={half}")
                        {
                            if (!dict.ContainsKey(key))
                                dict.Add(key, val);
                        }
                    }
                }

                return dict;
            }


            /// <summary>
            /// Joins object names from the root down with '/', for example
            /// "ViewManager/LoadingView(Clone)/Description". Sibling objects with identical names
            /// give identical paths, and a null object yields the text "null".
            /// </summary>
            public static string GetGameObjectPath(GameObject obj)
            {
                if (obj == null)
                    return "null";

                string path = obj.name;
                Transform parent = obj.transform.parent;

                while (parent != null)
                {
                    path = parent.name + "/" + path;
                    parent = parent.parent;
                }

                return path;
            }

        }
       
    }
    /// <summary>
    /// Greedy word wrap filled from the end of the text: words are taken last to first, and each is
    /// prepended to the current line until the measured width passes the limit. Example with room
    /// for two words, "a b c d": lines "c d" then "a b" are returned as "c d\na b". So the end of
    /// the input comes first, while words within a line keep their order.
    /// </summary>
    internal class RTLWordWrap
    {
        public static string Apply(UnityEngine.UI.Text text, string input)
        {
            // Five percent of the rect width is left as margin.
            float maxWidth = text.rectTransform.rect.width * 0.95f;
            // Settings come from the Text's own font, size and style, so measured widths follow
            // what it renders.
            var settings = text.GetGenerationSettings(text.rectTransform.rect.size);
            settings.generateOutOfBounds = false;

            // An empty separator array splits on any whitespace, and RemoveEmptyEntries drops runs
            // of it.
            string[] words = input.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
            Array.Reverse(words);

            List<string> lines = new List<string>();
            TextGenerator generator = new TextGenerator();
            string currentLine = "";

            for (int i = 0; i < words.Length; i++)
            {
                string testLine = string.IsNullOrEmpty(currentLine) ? words[i] : words[i] + " " + currentLine;
                // Preferred width is divided by pixelsPerUnit so it is compared in the same units
                // as the rect width.
                float width = generator.GetPreferredWidth(testLine, settings) / text.pixelsPerUnit;

                // The currentLine check places a single word wider than the limit on its own line
                // rather than breaking it.
                if (width > maxWidth && !string.IsNullOrEmpty(currentLine))
                {
                    lines.Add(currentLine);
                    currentLine = words[i];
                }
                else
                {
                    currentLine = testLine;
                }
            }

            if (!string.IsNullOrEmpty(currentLine))
                lines.Add(currentLine);

            return string.Join("\n", lines);
        }

    }
}
