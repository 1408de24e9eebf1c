/*
 * Dumps readable strings from the game's "config" TextAsset into Config_Translation.txt, the file
 * RTLPatches reads. A Harmony postfix on the TextAsset.bytes getter scans the returned bytes with
 * ExtractEnglishStrings for type-tagged, length-prefixed UTF-8 records. It then either writes a
 * fresh file or appends the strings the existing file lacks. Entries are written as identity pairs
 * "text=text" with newlines and tabs escaped, which the loader drops until the right side is
 * edited. _hasDumped limits the work to one successful run per session, and the bytes returned to
 * the game are not changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using HarmonyLib;
using BepInEx.Unity.IL2CPP;
using BepInEx;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace AILIMIT
{
    public class TextAssetExtractor
    {
        [HarmonyPatch(typeof(UnityEngine.TextAsset), "bytes", MethodType.Getter)]
        public static class TextAssetPatch
        {
            /// <summary>
            /// Compared by exact, case-sensitive equality with the asset's name.
            /// </summary>
            private const string TargetAssetName = "config";
            private const string TranslationFileName = "Config_Translation.txt";
            /// <summary>
            /// Set only after a run that did not throw, so a failed attempt is repeated on the next
            /// read of the asset.
            /// </summary>
            private static bool _hasDumped = false;

            /// <summary>
            /// Runs after every read of any TextAsset's bytes; the name filter comes first, so
            /// other assets cost one string comparison.
            /// </summary>
            private static void Postfix(UnityEngine.TextAsset __instance, ref Il2CppStructArray<byte> __result)
            {
                // Filter by asset name
                if (__instance.name != TargetAssetName) return;
                if (_hasDumped) return;

                var pluginFolder = Path.Combine(BepInEx.Paths.PluginPath, Plugin.ModFolder);
                var translationPath = Path.Combine(pluginFolder, "Translation", TranslationFileName);
                try
                {
                    // The interop array is converted to a managed byte[] for scanning; __result
                    // itself is never reassigned.
                    byte[] data = __result;

                    // Check if file exists
                    if (!File.Exists(translationPath))
                    {
                        // First time - create and dump
                        Plugin.Log.LogInfo($"[Dumper] Translation file not found. Creating new file and extracting strings from {TargetAssetName}...");
                        DumpStringsToFile(data, translationPath);
                    }
                    else
                    {
                        // File exists - check for new strings
                        Plugin.Log.LogInfo($"[Dumper] Translation file exists. Checking for new strings...");
                        UpdateTranslationFile(data, translationPath);
                    }

                    _hasDumped = true;
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogError($"[Dumper] Error during extraction: {ex.Message}");
                }
            }

            /// <summary>
            /// Writes a header of '#' lines, which both readers skip, then one identity entry per
            /// extracted string with a blank line after each, then a total-count comment. Strings
            /// found more than once are written more than once, and the loader keeps the first of
            /// duplicate keys.
            /// </summary>
            private static void DumpStringsToFile(byte[] data, string path)
            {
                var output = new List<string>();

                // Add header
                output.Add("# Translation File - Extracted Strings");
                output.Add("# Format: OriginalText=TranslatedText");
                output.Add("# Edit the text after '=' to create translations");
                output.Add("# Use \\n for line breaks in your translations");
                output.Add("");

                var extractedStrings = ExtractEnglishStrings(data);

                foreach (var str in extractedStrings)
                {
                    // Carriage returns are dropped and newlines and tabs are escaped, so each
                    // entry fits on one line. The loader turns \n and \t back.
                    string escaped = Escape(str);
                    output.Add($"{escaped}={escaped}"); // Default: same text (you edit after =)
                    output.Add(""); // Empty line for separation
                }

                output.Add($"# Total English strings extracted: {extractedStrings.Count}");

                File.WriteAllLines(path, output, System.Text.Encoding.UTF8);
                Plugin.Log.LogInfo($"[Dumper] Created new translation file with {extractedStrings.Count} English strings");
            }

            /// <summary>
            /// Collects the keys already in the file and appends only game strings whose key is
            /// absent. The file is rewritten only if something was added, and existing lines,
            /// including edited translations, are kept as they are.
            /// </summary>
            private static void UpdateTranslationFile(byte[] data, string path)
            {
                // Read existing translations
                var existingStrings = new HashSet<string>();
                var existingLines = new List<string>(File.ReadAllLines(path, System.Text.Encoding.UTF8));

                foreach (var line in existingLines)
                {
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#"))
                        continue;

                    var parts = line.Split(new[] { '=' }, 2);
                    if (parts.Length >= 1)
                    {
                        // Keys stay escaped, as the file holds them.
                        string key = parts[0].Trim();
                        existingStrings.Add(key);
                    }
                }

                Plugin.Log.LogInfo($"[Dumper] Found {existingStrings.Count} existing strings in translation file");

                // Extract strings from current game data
                var gameStrings = ExtractEnglishStrings(data);

                // Find new strings (in game but not in file)
                var newStrings = new List<string>();
                foreach (var str in gameStrings)
                {
                    // Looked up as the file holds its key: escaped, cut at the first '=' and
                    // trimmed.
                    if (!existingStrings.Contains(Escape(str).Split('=')[0].Trim()))
                    {
                        newStrings.Add(str);
                    }
                }

                if (newStrings.Count > 0)
                {
                    Plugin.Log.LogInfo($"[Dumper] Found {newStrings.Count} new strings! Adding to file...");

                    // Remove old total line from end
                    for (int i = existingLines.Count - 1; i >= 0; i--)
                    {
                        if (existingLines[i].StartsWith("# Total English strings"))
                        {
                            existingLines.RemoveAt(i);
                            break;
                        }
                    }

                    // Add new strings at the end
                    foreach (var str in newStrings)
                    {
                        string escaped = Escape(str);
                        existingLines.Add($"{escaped}={escaped}");
                        existingLines.Add(""); // Empty line for separation
                        // The log shows at most the first 50 characters of each new string.
                        Plugin.Log.LogInfo($"[Dumper] New: {str.Substring(0, Math.Min(50, str.Length))}...");
                    }

                    // The count adds distinct existing keys to the new strings, so it can differ
                    // from the number of entry lines in the file.
                    existingLines.Add($"# Total English strings: {existingStrings.Count + newStrings.Count}");

                    File.WriteAllLines(path, existingLines, System.Text.Encoding.UTF8);
                    Plugin.Log.LogInfo($"[Dumper] Updated translation file! Added {newStrings.Count} new strings");
                }
                else
                {
                    Plugin.Log.LogInfo($"[Dumper] No new strings found. Translation file is up to date.");
                }
            }

            /// <summary>The form a string takes in the file, one line long.</summary>
            private static string Escape(string str) => str.Replace("\r", "").Replace("\n", "\\n").Replace("\t", "\\t");

            /// <summary>
            /// Only accepted strings move the scan past their data; every other offset advances by
            /// one byte, so headers inside rejected or non-string data are still tested.
            /// </summary>
            private static List<string> ExtractEnglishStrings(byte[] data)
            {
                var detectedStrings = new List<string>();

                // Format: [2-byte type ID][2-byte marker 0x0006][4-byte int32 length][string data]
                for (int i = 0; i <= data.Length - 8; i++)
                {
                    int typeMarker = data[i + 2];
                    if (typeMarker == 0x06 && data[i + 3] == 0x00)
                    {
                        
                        ushort typeID = BitConverter.ToUInt16(data, i);
                        int strLen = BitConverter.ToInt32(data, i + 4);

                        // Reasonable string length
                        if (strLen > 0 && strLen < 100000 && i + 8 + strLen <= data.Length)
                        {
                            try
                            {
                                // Extract the string
                                string extracted = System.Text.Encoding.UTF8.GetString(data, i + 8, strLen);

                                // Type ID 0x05 = String, also check readability
                                if (typeID == 0x05 && IsReadable(extracted))
                                {
                                    detectedStrings.Add(extracted);
                                    // With the loop's own increment, i lands right after the
                                    // string. A record at 100 with length 20 has data at 108 to
                                    // 127, and i becomes 100 + 7 + 20 + 1 = 128.
                                    i += 7 + strLen; // Skip past this string
                                }
                            }
                            catch (Exception ex)
                            {
                                Plugin.Log.LogWarning($"[Dumper] Decode error at 0x{i:X}: {ex.Message}");
                            }
                        }
                    }
                }

                Plugin.Log.LogInfo($"[Dumper] Extraction complete: {detectedStrings.Count} English strings found");
                return detectedStrings;
            }

            /// <summary>
            /// At least 60% of characters must be non-control, with CR, LF and tab counted as
            /// readable; 10 characters with 4 other control characters give 6/10 = 0.6 and pass.
            /// Empty and whitespace-only strings are rejected first.
            /// </summary>
            private static bool IsReadable(string content)
            {
                if (string.IsNullOrEmpty(content))
                    return false;

                if (content.Trim().Length == 0)
                    return false;

                // Check if at least 60% of characters are readable
                double printableCount = content.Count(c => !char.IsControl(c) || c == '\r' || c == '\n' || c == '\t');
                return (printableCount / content.Length) >= 0.6;
            }
        }
    }

    
}
