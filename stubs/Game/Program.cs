// Stand-in for the host: BepInEx's chainloader loads the plugins below <game>/BepInEx/plugins,
// then the game plays what its folder holds and prints what each object ends up with.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args)
    {
        string game = Path.GetFullPath(args.Length > 0 ? args[0] : "game");
        LoadPlugins(Path.Combine(game, "BepInEx", "plugins"));
        PlayConfig(game);
        PlayTexts(game);
        PlaySprites(game);
    }

    /// <summary>The chainloader: loads each managed assembly below the folder and starts each plugin.</summary>
    public static void LoadPlugins(string pluginPath)
    {
        Paths.PluginPath = pluginPath;
        // The host supplies the OS's kernel32, which .NET would not look for beside the game.
        string kernel32 = Path.Combine(AppContext.BaseDirectory, "libkernel32.so");
        AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, name) => name == "kernel32" ? NativeLibrary.Load(kernel32) : IntPtr.Zero;

        foreach (string file in Directory.GetFiles(pluginPath, "*.dll", SearchOption.AllDirectories))
        {
            try
            {
                AssemblyName.GetAssemblyName(file);
            }
            catch (BadImageFormatException)
            {
                continue;
            }
            foreach (var type in Assembly.LoadFrom(file).GetTypes().Where(t => t.IsSubclassOf(typeof(BasePlugin)) && !t.IsAbstract && t.GetCustomAttribute<BepInPlugin>() != null))
            {
                try
                {
                    ((BasePlugin)Activator.CreateInstance(type)).Load();
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[Error  :   BepInEx] Error loading [{type.GetCustomAttribute<BepInPlugin>().Name}]: {ex}");
                }
            }
        }
    }

    /// <summary>The game reads its configuration, the TextAsset named config, once.</summary>
    private static void PlayConfig(string game)
    {
        string path = Path.Combine(game, "config.bytes");
        if (!File.Exists(path)) return;
        byte[] bytes = new TextAsset("config", File.ReadAllBytes(path)).bytes;
        Console.WriteLine($"config: {bytes.Length} bytes");
    }

    /// <summary>Each line of texts.txt is hierarchy/path, a tab and the text.</summary>
    private static void PlayTexts(string game)
    {
        string path = Path.Combine(game, "texts.txt");
        if (!File.Exists(path)) return;
        foreach (string line in File.ReadAllLines(path))
        {
            string[] fields = line.Split('\t', 2);
            if (fields.Length < 2) continue;

            Transform parent = null;
            GameObject gameObject = null;
            foreach (string name in fields[0].Split('/'))
            {
                gameObject = new GameObject(name);
                gameObject.transform.parent = parent;
                parent = gameObject.transform;
            }

            var text = gameObject.AddComponent<Text>();
            text.alignment = TextAnchor.UpperLeft;
            text.horizontalOverflow = HorizontalWrapMode.Wrap;
            text.fontSize = 14;
            text.pixelsPerUnit = 1;
            text.rectTransform.rect = new Rect(0, 0, 300, 100);
            text.font = new Font { name = "SourceHanSerif-Medium" };
            text.text = fields[1].Replace("\\n", "\n");
            Console.WriteLine($"{fields[0]}\t{text.text.Replace("\n", "\\n")}\t{text.alignment}\t{text.font.name}");
        }
    }

    /// <summary>Each PNG in Sprites/ is shown four ways: on an Image through its setter, on a
    /// SpriteRenderer, on an Image enabled with the sprite already in it, and on a RawImage.</summary>
    private static void PlaySprites(string game)
    {
        string folder = Path.Combine(game, "Sprites");
        if (!Directory.Exists(folder)) return;
        foreach (string file in Directory.GetFiles(folder, "*.png").OrderBy(f => f, StringComparer.Ordinal))
        {
            string name = Path.GetFileNameWithoutExtension(file);
            var texture = new Texture2D(2, 2) { name = name };
            ImageConversion.LoadImage(texture, File.ReadAllBytes(file));
            var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            sprite.name = name;

            var image = new GameObject(name).AddComponent<Image>();
            image.sprite = sprite;
            var spriteRenderer = new GameObject(name).AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = sprite;
            var enabledImage = new GameObject(name).AddComponent<Image>();
            enabledImage.m_Sprite = sprite;
            enabledImage.OnEnable();
            var rawImage = new GameObject(name).AddComponent<RawImage>();
            rawImage.texture = texture;

            Console.WriteLine($"{name}\tImage\t{Describe(image.sprite, image.sprite.rect)}");
            Console.WriteLine($"{name}\tSpriteRenderer\t{Describe(spriteRenderer.sprite, spriteRenderer.sprite.rect)}");
            Console.WriteLine($"{name}\tImage (enabled)\t{Describe(enabledImage.sprite, enabledImage.sprite.rect)}");
            Console.WriteLine($"{name}\tRawImage\t{Describe(rawImage.texture, new Rect(0, 0, rawImage.texture.width, rawImage.texture.height))}");
        }
    }

    private static string Describe(UnityEngine.Object asset, Rect rect) => $"'{asset.name}' {rect.width}x{rect.height}";
}
