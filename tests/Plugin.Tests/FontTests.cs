/*
 * Sets Text.font on a new component, in the process where the shared fixture loaded the plugin
 * with a bundle naming sqex-MonoSix. Only SourceHanSerif-Medium is expected to be swapped.
 */
using UnityEngine;
using Xunit;
using Text = UnityEngine.UI.Text;

namespace Plugin.Tests
{
    [Collection("Loaded plugin")]
    public class FontTests
    {
        /// <summary>
        /// The fixture is taken only so that xUnit loads the plugin before these tests run.
        /// </summary>
        public FontTests(LoadedPlugin plugin) { }

        [Theory]
        [InlineData("SourceHanSerif-Medium", "sqex-MonoSix")]
        [InlineData("Arial", "Arial")]
        public void BundleFontTakesThePlaceOfSourceHanSerif(string font, string shown)
        {
            var text = new GameObject("Text").AddComponent<Text>();
            text.font = new Font { name = font };
            Assert.Equal(shown, text.font.name);
        }
    }
}
