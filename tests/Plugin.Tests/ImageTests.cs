/*
 * ImageTests starts the game process with a replacement PNG and reads the sprite each of four
 * components ends up showing. ImageSavingTests runs in the process where the shared fixture loaded
 * the plugin. It switches saving on and then sets sprites and textures on components, checking the
 * PNG files written under the mod's Images folder.
 */
using System.IO;
using BigGustave;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Plugin.Tests
{
    public class ImageTests
    {
        [Fact]
        public void ReplacementTakesThePlaceOfTheSpriteOnEachComponent()
        {
            using var game = new GameFolder();
            // a is 4x4 red and b is 3x5 green; only a has a replacement, which is 8x2 blue.
            game.Write("Sprites/a.png", GameFolder.Png(4, 4, x => GameFolder.Red));
            game.Write("Sprites/b.png", GameFolder.Png(3, 5, x => GameFolder.Green));
            game.Write("BepInEx/plugins/TortaTo/Images/Replacement/a.png", GameFolder.Png(8, 2, x => GameFolder.Blue));
            // A replacement sprite has no name, and is not replaced in its turn by Unnamed.png.
            game.Write("BepInEx/plugins/TortaTo/Images/Replacement/Unnamed.png", GameFolder.Png(1, 1, x => GameFolder.Red));

            string output = game.Run();

            foreach (string component in new[] { "Image", "SpriteRenderer", "Image (enabled)", "RawImage" })
            {
                // Each line prints the asset's name and size, so a shows the nameless 8x2
                // replacement on every component, including the RawImage's texture. b keeps its
                // own name and size.
                Assert.Contains($"a\t{component}\t'' 8x2", output);
                Assert.Contains($"b\t{component}\t'b' 3x5", output);
            }
        }
    }

    [Collection("Loaded plugin")]
    public class ImageSavingTests
    {
        private readonly LoadedPlugin plugin;

        public ImageSavingTests(LoadedPlugin plugin) => this.plugin = plugin;

        [Fact]
        public void SavesEachSpriteRectOnceUnderACleanName()
        {
            // EnableSaving is a static field, so it stays on for every test sharing this
            // collection's loaded plugin. It is set before any component below is given a sprite.
            plugin.Assembly.GetType("AILIMIT.ImageReplacer").GetField("EnableSaving").SetValue(null, true);
            // Red on the left half, blue on the right.
            var atlas = new Texture2D(1, 1);
            ImageConversion.LoadImage(atlas, GameFolder.Png(4, 2, x => x < 2 ? GameFolder.Red : GameFolder.Blue));
            // The right half of the atlas, x 2 to 3.
            var right = Sprite.Create(atlas, new Rect(2, 0, 2, 2), new Vector2(0.5f, 0.5f));
            right.name = "UI/Icon";
            // Same texture and same rectangle under another name; the test expects no second file
            // for it.
            var same = Sprite.Create(atlas, new Rect(2, 0, 2, 2), new Vector2(0.5f, 0.5f));
            same.name = "Same pixels";
            var green = new Texture2D(1, 1);
            ImageConversion.LoadImage(green, GameFolder.Png(1, 3, x => GameFolder.Green));
            var greenSprite = Sprite.Create(green, new Rect(0, 0, 1, 3), new Vector2(0.5f, 0.5f));
            greenSprite.name = "Green";

            new GameObject("Image").AddComponent<Image>().sprite = right;
            new GameObject("Image").AddComponent<Image>().sprite = same;
            new GameObject("Renderer").AddComponent<SpriteRenderer>().sprite = greenSprite;
            new GameObject("Raw").AddComponent<RawImage>().texture = atlas;

            string images = Path.Combine(plugin.ModFolder, "Images");
            // The saved file sits under a folder named for the component type, and the / in
            // UI/Icon becomes an underscore.
            var saved = Png.Open(File.ReadAllBytes(Path.Combine(images, "Image", "UI_Icon.png")));
            Assert.Equal((2, 2), (saved.Width, saved.Height));
            // Blue at the crop's first pixel shows that the right half was taken, not the whole
            // atlas.
            Assert.Equal(GameFolder.Blue, saved.GetPixel(0, 0));
            Assert.False(File.Exists(Path.Combine(images, "Image", "Same pixels.png")));
            Assert.Equal(3, Png.Open(File.ReadAllBytes(Path.Combine(images, "SpriteRenderer", "Green.png"))).Height);
            // The RawImage's texture is saved under the GameObject's name, Raw, at the full atlas
            // width of 4.
            Assert.Equal(4, Png.Open(File.ReadAllBytes(Path.Combine(images, "RawImage", "Raw.png"))).Width);
        }
    }
}
