using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using BigGustave;

namespace Plugin.Tests
{
    /// <summary>A stand-in game's folder in a temporary folder, with a copy of the built mod folder.</summary>
    internal sealed class GameFolder : IDisposable
    {
        /// <summary>
        /// Found by walking up from the test output folder to the first folder that holds
        /// src/Plugin.csproj.
        /// </summary>
        private static readonly string Root = FindRoot(AppContext.BaseDirectory);

        public GameFolder()
        {
            // Path's initializer has already run by this point, so the copy lands in this
            // instance's own temporary folder.
            CopyFolder(System.IO.Path.Combine(Root, "game", "BepInEx"), System.IO.Path.Combine(Path, "BepInEx"));
        }

        public string Path { get; } = Directory.CreateTempSubdirectory("game").FullName;
        public string ModFolder => System.IO.Path.Combine(Path, "BepInEx", "plugins", "TortaTo");

        public void Write(string relativePath, string text) => Write(relativePath, Encoding.UTF8.GetBytes(text));

        public void Write(string relativePath, byte[] data)
        {
            string file = System.IO.Path.Combine(Path, relativePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            File.WriteAllBytes(file, data);
        }

        /// <summary>Starts the game with the plugin, as the README's start command does, and returns what it printed.</summary>
        public string Run()
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(System.IO.Path.Combine(AppContext.BaseDirectory, "Game.dll"));
            start.ArgumentList.Add(Path);
            // Standard error is read asynchronously while standard output is read to the end, so
            // neither pipe can fill and stall the child process. The error text comes after the
            // output, so the order between the two streams is lost.
            using var process = Process.Start(start);
            var error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output + error.Result;
        }

        public static readonly Pixel Red = new Pixel(255, 0, 0), Green = new Pixel(0, 255, 0), Blue = new Pixel(0, 0, 255);

        /// <summary>
        /// Every row repeats the same colours, since the callback gets only the column. For
        /// example, Png(4, 2, x =&gt; x &lt; 2 ? Red : Blue) gives a red left half and a blue right
        /// half.
        /// </summary>
        public static byte[] Png(int width, int height, Func<int, Pixel> pixelInColumn)
        {
            var builder = PngBuilder.Create(width, height, true);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    builder.SetPixel(pixelInColumn(x), x, y);
            using var stream = new MemoryStream();
            builder.Save(stream);
            return stream.ToArray();
        }

        public void Dispose() => Directory.Delete(Path, true);

        /// <summary>
        /// If no such folder exists, GetDirectoryName eventually returns null at the filesystem
        /// root, and Path.Combine then throws.
        /// </summary>
        private static string FindRoot(string folder) =>
            File.Exists(System.IO.Path.Combine(folder, "src", "Plugin.csproj")) ? folder : FindRoot(System.IO.Path.GetDirectoryName(folder));

        private static void CopyFolder(string source, string dest)
        {
            Directory.CreateDirectory(dest);
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, System.IO.Path.Combine(dest, System.IO.Path.GetFileName(file)));
            foreach (string folder in Directory.GetDirectories(source))
                CopyFolder(folder, System.IO.Path.Combine(dest, System.IO.Path.GetFileName(folder)));
        }
    }
}
