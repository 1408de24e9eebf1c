/*
 * Loads the TextReshaping.dll that matches the process bitness from a subfolder beside the plugin
 * assembly by calling LoadLibrary directly. This puts the native library in the process before the
 * bare-name DllImport in AssemblyLoader is used. Each step logs through Plugin.Log, which must be
 * set first. Every failure is logged with diagnostics and rethrown to the caller; the module
 * handle is neither kept nor freed.
 */
using System;
using System.Runtime.InteropServices;
using BepInEx;
using BepInEx.Logging;

namespace AILIMIT
{
    internal class NativeLoader
    {
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string lpFileName);

        public static void Load()
        {
            Plugin.Log.LogInfo("=== Starting NativeLoader.Load() ===");

            try
            {
                // Get the directory of the plugin assembly
                string pluginsPath = System.IO.Path.GetDirectoryName(typeof(NativeLoader).Assembly.Location);
                // Picks the x64 or x86 subfolder, e.g. a 64-bit game loads <assembly
                // folder>\x64\TextReshaping.dll.
                string architecture = Environment.Is64BitProcess ? "x64" : "x86";
                string dllPath = System.IO.Path.Combine(pluginsPath, architecture, "TextReshaping.dll");

                Plugin.Log.LogInfo($"Base directory: {pluginsPath}");
                Plugin.Log.LogInfo($"Architecture: {architecture}");
                Plugin.Log.LogInfo($"DLL path: {dllPath}");
                Plugin.Log.LogInfo($"Process is 64-bit: {Environment.Is64BitProcess}");

                // Check if architecture folder exists
                string archFolder = System.IO.Path.Combine(pluginsPath, architecture);
                // A missing folder fails before the file check; the throw lands in the catch
                // below, which logs and rethrows.
                if (!System.IO.Directory.Exists(archFolder))
                {
                    Plugin.Log.LogError($"Architecture directory not found: {archFolder}");
                    throw new Exception($"Directory not found: {archFolder}");
                }

                Plugin.Log.LogInfo($"Architecture directory exists: {archFolder}");

                // Check if DLL exists
                if (!System.IO.File.Exists(dllPath))
                {
                    Plugin.Log.LogError($"TextReshaping.dll not found at: {dllPath}");

                    // Additional diagnostics
                    string[] alternativePaths = new[]
                    {
                System.IO.Path.Combine(pluginsPath, "TextReshaping.dll"),
                System.IO.Path.Combine(pluginsPath, "..", architecture, "TextReshaping.dll"),
                System.IO.Path.Combine(BepInEx.Paths.PluginPath, "AILIMIT", architecture, "TextReshaping.dll")
            };

                    // Only reports which of these other locations hold the DLL; none of them is
                    // loaded, and the method still throws.
                    Plugin.Log.LogWarning("Searching in alternative paths:");
                    foreach (var altPath in alternativePaths)
                    {
                        bool exists = System.IO.File.Exists(altPath);
                        Plugin.Log.LogInfo($"  - {altPath}: {(exists ? "FOUND" : "NOT FOUND")}");
                    }

                    throw new Exception($"TextReshaping.dll not found at: {dllPath}");
                }

                // Get file info
                var fileInfo = new System.IO.FileInfo(dllPath);
                // Size and write time help tell which build of the DLL is on disk.
                Plugin.Log.LogInfo($"DLL file size: {fileInfo.Length} bytes");
                Plugin.Log.LogInfo($"DLL last modified: {fileInfo.LastWriteTime}");

                // Attempt to load with detailed error reporting
                Plugin.Log.LogInfo("Attempting to load DLL...");
                // LoadLibrary is given the full path; it returns zero on failure.
                IntPtr handle = LoadLibrary(dllPath);

                if (handle == IntPtr.Zero)
                {
                    // SetLastError on the import keeps the Win32 code from the failed call
                    // available here.
                    int errorCode = Marshal.GetLastWin32Error();
                    Plugin.Log.LogError($"LoadLibrary failed with error code: {errorCode}");
                    Plugin.Log.LogError($"Error description: {GetErrorMessage(errorCode)}");

                    // Common error codes
                    Plugin.Log.LogError("Common error codes:");
                    Plugin.Log.LogError("  126 - Module not found (missing dependencies)");
                    Plugin.Log.LogError("  193 - Not a valid Win32 application (architecture mismatch)");
                    Plugin.Log.LogError("  998 - Invalid access to memory location");

                    // Caught by the catch below, so this failure is logged again there before
                    // being rethrown.
                    throw new Exception($"Failed to load TextReshaping.dll. Error code: {errorCode} - {GetErrorMessage(errorCode)}");
                }

                // handle.ToString("X") prints the module address in hex.
                Plugin.Log.LogInfo($"✓ DLL loaded successfully! Handle: 0x{handle.ToString("X")}");
                Plugin.Log.LogInfo("=== NativeLoader.Load() completed successfully ===");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"=== NativeLoader.Load() FAILED ===");
                Plugin.Log.LogError($"Exception type: {ex.GetType().Name}");
                Plugin.Log.LogError($"Exception message: {ex.Message}");
                Plugin.Log.LogError($"Stack trace: {ex.StackTrace}");

                if (ex.InnerException != null)
                {
                    Plugin.Log.LogError($"Inner exception: {ex.InnerException.Message}");
                }

                // throw; keeps the original stack trace and passes the failure to Plugin.Load, so
                // nothing after the NativeLoader.Load call there runs.
                throw;
            }
        }

        /// <summary>
        /// Only the listed codes get a description; any other becomes "Unknown error (n)".
        /// </summary>
        private static string GetErrorMessage(int errorCode)
        {
            return errorCode switch
            {
                126 => "The specified module could not be found (missing dependencies like MSVCR/UCRT)",
                193 => "Not a valid Win32 application (x86/x64 mismatch)",
                998 => "Invalid access to memory location",
                127 => "The specified procedure could not be found",
                _ => $"Unknown error ({errorCode})"
            };
        }
    }
}
