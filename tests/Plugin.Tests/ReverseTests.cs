/*
 * Calls the static AILIMIT.Reverse.Process through reflection on the loaded assembly, once for
 * each input and expected output.
 */
using Xunit;

namespace Plugin.Tests
{
    [Collection("Loaded plugin")]
    public class ReverseTests
    {
        private readonly LoadedPlugin plugin;

        public ReverseTests(LoadedPlugin plugin) => this.plugin = plugin;

        [Theory]
        [InlineData("<b>abc</b>", "<b>cba</b>")]
        [InlineData("<b>a</b>", "<b>a</b>")]
        [InlineData("ab$ncd", "ba$ndc")]
        [InlineData(" abc ", "cba")]
        public void ReversesTextBetweenTagsEachLineOrTheWhole(string input, string reversed)
        {
            // GetMethod with only a name finds public methods alone, so Process must stay public
            // for this lookup.
            var process = plugin.Assembly.GetType("AILIMIT.Reverse").GetMethod("Process");
            Assert.Equal(reversed, process.Invoke(null, new object[] { input }));
        }
    }
}
