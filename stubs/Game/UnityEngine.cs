// Stand-in for the Unity engine's UnityEngine API: only the members the plugin calls, with plain
// behaviour. Setters and getters that the plugin patches are real methods that are never inlined.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using BigGustave;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public class Object
    {
        private static int lastInstanceID;
        private readonly int instanceID = ++lastInstanceID;

        public virtual string name { get; set; } = "";

        public int GetInstanceID() => instanceID;

        /// <summary>
        /// Does nothing in this stub; Unity destroys the object.
        /// </summary>
        public static void Destroy(Object obj) { }
    }

    public class GameObject : Object
    {
        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new() => new T { gameObject = this };
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
    }

    public class Transform : Component
    {
        public Transform parent { get; set; }
    }

    public class RectTransform : Transform
    {
        public Rect rect { get; set; }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Vector2 size => new Vector2(width, height);
    }

    public enum TextAnchor { UpperLeft, UpperRight, MiddleLeft, MiddleRight }

    public enum HorizontalWrapMode { Wrap, Overflow }

    public class Font : Object { }

    public struct TextGenerationSettings
    {
        public bool generateOutOfBounds;
        public int fontSize;
    }

    public class TextGenerator
    {
        /// <summary>A plain measure: each character is half the font size wide.</summary>
        public float GetPreferredWidth(string str, TextGenerationSettings settings) => str.Length * settings.fontSize / 2f;
    }

    /// <summary>The stand-in bundle file is a text file naming its assets, one a line.</summary>
    public class AssetBundle : Object
    {
        private string[] assetNames;

        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? new AssetBundle { assetNames = File.ReadAllLines(path) } : null;

        public T LoadAsset<T>(string name) where T : Object, new() =>
            Array.Exists(assetNames, assetName => assetName.Trim() == name) ? new T { name = name } : null;

        /// <summary>
        /// Does nothing here; Unity unloads the bundle and, given true, also destroys the assets
        /// loaded from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset(string name, byte[] data)
        {
            this.name = name;
            this.data = data;
        }

        public Il2CppStructArray<byte> bytes { [MethodImpl(MethodImplOptions.NoInlining)] get => data; }
    }

    /// <summary>RGBA pixels, row by row from the bottom, as Unity counts rows.</summary>
    public class Texture : Object
    {
        internal byte[] pixels = new byte[0];

        public int width { get; private set; }
        public int height { get; private set; }

        internal void Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
        }

        /// <summary>Copies a block of pixels, clipped to both textures.</summary>
        internal static void Copy(Texture source, int sourceX, int sourceY, int blockWidth, int blockHeight, Texture dest, int destX, int destY)
        {
            for (int row = 0; row < blockHeight; row++)
                for (int column = 0; column < blockWidth; column++)
                {
                    int sx = sourceX + column, sy = sourceY + row, dx = destX + column, dy = destY + row;
                    if (sx < 0 || sy < 0 || sx >= source.width || sy >= source.height || dx < 0 || dy < 0 || dx >= dest.width || dy >= dest.height)
                        continue;
                    Array.Copy(source.pixels, (sy * source.width + sx) * 4, dest.pixels, (dy * dest.width + dx) * 4, 4);
                }
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) => Resize(width, height);

        public void ReadPixels(Rect source, int destX, int destY) =>
            Copy(RenderTexture.active, (int)source.x, (int)source.y, (int)source.width, (int)source.height, this, destX, destY);

        /// <summary>
        /// Empty here, because the pixel array is the only copy; in Unity this uploads the changed
        /// pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public enum RenderTextureFormat { Default }

    public enum RenderTextureReadWrite { Linear }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        /// <summary>
        /// Ignores the depth, format and read-write arguments and always makes a new texture, where
        /// Unity may hand back a pooled one.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            var texture = new RenderTexture();
            texture.Resize(width, height);
            return texture;
        }

        /// <summary>
        /// Empty; Unity returns the texture to its pool.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Copies pixel for pixel, clipped to the destination, without the scaling Unity's Blit
        /// applies when the sizes differ.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) => Texture.Copy(source, 0, 0, source.width, source.height, dest, 0, 0);
    }

    /// <summary>PNG reading and writing, handed on to BigGustave.</summary>
    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(Texture2D tex)
        {
            var builder = PngBuilder.Create(tex.width, tex.height, true);
            for (int y = 0; y < tex.height; y++)
                for (int x = 0; x < tex.width; x++)
                {
                    int i = (y * tex.width + x) * 4;
                    builder.SetPixel(new Pixel(tex.pixels[i], tex.pixels[i + 1], tex.pixels[i + 2], tex.pixels[i + 3], false), x, tex.height - 1 - y);
                }
            using var stream = new MemoryStream();
            builder.Save(stream);
            return stream.ToArray();
        }

        /// <summary>Resizes the texture to the PNG's size.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            // Unlike Unity, which returns false for data it cannot read, this returns true
            // whenever it returns at all.
            var png = Png.Open(data);
            tex.Resize(png.Width, png.Height);
            for (int y = 0; y < png.Height; y++)
                for (int x = 0; x < png.Width; x++)
                {
                    var pixel = png.GetPixel(x, png.Height - 1 - y);
                    int i = (y * png.Width + x) * 4;
                    tex.pixels[i] = pixel.R;
                    tex.pixels[i + 1] = pixel.G;
                    tex.pixels[i + 2] = pixel.B;
                    tex.pixels[i + 3] = pixel.A;
                }
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot is ignored here, while Unity keeps it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public class SpriteRenderer : Component
    {
        private Sprite m_Sprite;

        public Sprite sprite { get => m_Sprite; [MethodImpl(MethodImplOptions.NoInlining)] set => m_Sprite = value; }
    }
}
