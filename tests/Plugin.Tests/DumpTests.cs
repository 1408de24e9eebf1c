/*
 * Builds a config.bytes of length-prefixed text records, starts the game with the plugin and
 * checks the translation file the plugin writes. It then starts the game again with one more
 * record and checks that only that record is appended. The record layout the plugin scans for is
 * the one Record writes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Plugin.Tests
{
    public class DumpTests
    {
        /// <summary>A record: 2-byte type id, 2-byte marker 0x0006, 4-byte length, UTF-8 text.</summary>
        private static byte[] Record(ushort typeId, string text, int? length = null)
        {
            // For example, Record(5, "HP=100") on a little-endian machine gives 05 00, 06 00, 06
            // 00 00 00 and the six text bytes. Passing length lets a record claim more bytes than
            // actually follow it.
            byte[] data = Encoding.UTF8.GetBytes(text);
            return BitConverter.GetBytes(typeId).Concat(new byte[] { 6, 0 }).Concat(BitConverter.GetBytes(length ?? data.Length)).Concat(data).ToArray();
        }

        [Fact]
        public void FirstStartDumpsStringsAndALaterOneAppendsOnlyNewOnes()
        {
            using var game = new GameFolder();
            // The two leading bytes put the first record at an offset other than zero. Of the six
            // records, the expected file below keeps four: the type-7 record and the
            // control-character record are left out.
            byte[] first = new byte[] { 9, 9 }
                .Concat(Record(5, "Start Game"))
                .Concat(Record(5, "Line one\r\nLine two\twith tab"))
                .Concat(Record(7, "Other type"))
                .Concat(Record(5, "\u0001\u0002\u0003x"))
                .Concat(Record(5, " Padded "))
                .Concat(Record(5, "HP=100"))
                .ToArray();
            // This record claims 50 bytes, but only the 9 bytes of "Cut short" follow, and the
            // expected file has no entry for it.
            byte[] pastTheEnd = Record(5, "Cut short", 50);
            game.Write("config.bytes", first.Concat(pastTheEnd).ToArray());
            string file = Path.Combine(game.ModFolder, "Translation", "Config_Translation.txt");

            Assert.Contains("Created new translation file with 4 English strings", game.Run());
            Assert.Equal(new[]
            {
                "# Translation File - Extracted Strings",
                "# Format: OriginalText=TranslatedText",
                "# Edit the text after '=' to create translations",
                "# Use \\n for line breaks in your translations",
                "",
                "Start Game=Start Game",
                "",
                "Line one\\nLine two\\twith tab=Line one\\nLine two\\twith tab",
                "",
                " Padded = Padded ",
                "",
                "HP=100=HP=100",
                "",
                "# Total English strings extracted: 4",
            }, File.ReadAllLines(file));

            // Continue goes in before the cut record, so the cut record stays last and still runs
            // past the end.
            game.Write("config.bytes", first.Concat(Record(5, "Continue")).Concat(pastTheEnd).ToArray());
            // Skip(11) below passes the five header lines and the first three entries with their
            // blank lines, so the check starts at HP=100's entry. It expects the total line to be
            // rewritten as 5.
            Assert.Contains("Added 1 new strings", game.Run());
            // Padded and HP=100 are found under the keys the file holds for them.
            Assert.Equal(new[] { "HP=100=HP=100", "", "Continue=Continue", "", "# Total English strings: 5" },
                File.ReadAllLines(file).Skip(11));
        }
    }
}
