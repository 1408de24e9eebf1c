using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Plugin.Tests
{
    /// <summary>One start of the game with a translation file and the texts below; no font bundle.</summary>
    public class TranslatedGame
    {
        public TranslatedGame()
        {
            using var game = new GameFolder();
            game.Write("BepInEx/plugins/TortaTo/Translation/Config_Translation.txt", string.Join("\n",
                "# Note=ملاحظة",
                "",
                "Start Game=ابدأ اللعبة",
                "Hello=مرحبا",
                "World=عالم",
                "Level=المستوى",
                "Sword=سيف",
                "Story=هذه قصة طويلة عن سيف قديم وجده الفارس في الجبل البعيد بعد رحلة شاقة",
                "Two\\nlines=السطر الأول\\nالسطر الثاني",
                "Bold=<b>غامق</b>",
                "Score=النقاط HP 100",
                "Same=Same",
                "Twice=أول",
                "Twice=ثاني",
                "Tab\\there=مع تاب",
                "HP=100=HP=100"));
            game.Write("texts.txt", string.Join("\n",
                "UI/Start\tStart Game",
                "UI/Pair\tHello - World",
                "UI/KeyValue\tLevel   Sword",
                "UI/Item\t- Sword",
                "UI/Color\t<color=#ff0000>Hello</color>",
                "UI/None\tNothing here",
                "UI/Empty\t",
                "ViewManager/LoadingView(Clone)/Description\tStory",
                "UI/Story\tStory",
                "UI/Two\tTwo\\nlines",
                "UI/Bold\tBold",
                "UI/Score\tScore",
                "UI/Same\tSame",
                "UI/Twice\tTwice",
                "UI/Tab\tTab\there",
                "UI/Note\t# Note",
                "UI/HP\tHP"));
            foreach (string line in game.Run().Split('\n').Where(l => l.StartsWith("UI/") || l.StartsWith("ViewManager/")))
            {
                string[] fields = line.Split('\t');
                Texts[fields[0]] = (string.Join("\t", fields[1..^2]), fields[^2], fields[^1]);
            }
        }

        public Dictionary<string, (string Text, string Alignment, string Font)> Texts { get; } = new();
    }

    public class TranslationTests : IClassFixture<TranslatedGame>
    {
        private readonly Dictionary<string, (string Text, string Alignment, string Font)> texts;

        public TranslationTests(TranslatedGame game) => texts = game.Texts;

        [Fact]
        public void WholeTextIsShapedReversedAndWrappedToTheWidth()
        {
            Assert.Equal("ﺔﺒﻌﻠﻟﺍ ﺃﺪﺑﺍ", texts["UI/Start"].Text);
            // \n in the file and in the game's text is a newline; each line is reversed alone and
            // the lines' order flips.
            Assert.Equal("ﻲﻧﺎﺜﻟﺍ ﺮﻄﺴﻟﺍ\\nﻝﻭﻷﺍ ﺮﻄﺴﻟﺍ", texts["UI/Two"].Text);
            // 40 characters of 7 pixels fit in 95% of 300; the first line holds the sentence's start.
            Assert.Equal("ﻲﻓ ﺱﺭﺎﻔﻟﺍ ﻩﺪﺟﻭ ﻢﻳﺪﻗ ﻒﻴﺳ ﻦﻋ ﺔﻠﻳﻮﻃ ﺔﺼﻗ ﻩﺬﻫ\\nﺔﻗﺎﺷ ﺔﻠﺣﺭ ﺪﻌﺑ ﺪﻴﻌﺒﻟﺍ ﻞﺒﺠﻟﺍ", texts["UI/Story"].Text);
            // Latin words and numbers keep reading left to right.
            Assert.Equal("HP 100 ﻁﺎﻘﻨﻟﺍ", texts["UI/Score"].Text);
            // No font bundle: the font is left as it is.
            Assert.Equal("SourceHanSerif-Medium", texts["UI/Start"].Font);
        }

        [Fact]
        public void PairsItemsAndColorTagsAreTranslatedPartByPart()
        {
            Assert.Equal("ﺎﺒﺣﺮﻣ - ﻢﻟﺎﻋ", texts["UI/Pair"].Text);
            Assert.Equal("ﻯﻮﺘﺴﻤﻟﺍ   ﻒﻴﺳ", texts["UI/KeyValue"].Text);
            Assert.Equal("-ﻒﻴﺳ", texts["UI/Item"].Text);
            Assert.Equal("<color=#ff0000>ﺎﺒﺣﺮﻣ</color>", texts["UI/Color"].Text);
        }

        [Fact]
        public void TextsWithoutTranslationStayAsTheyAre()
        {
            Assert.Equal("Nothing here", texts["UI/None"].Text);
            Assert.Equal("", texts["UI/Empty"].Text);
        }

        [Fact]
        public void LeftAlignedTextOnAListedPanelTurnsRight()
        {
            Assert.Equal("UpperRight", texts["ViewManager/LoadingView(Clone)/Description"].Alignment);
            Assert.Equal(texts["UI/Story"].Text, texts["ViewManager/LoadingView(Clone)/Description"].Text);
            Assert.Equal("UpperLeft", texts["UI/Story"].Alignment);
        }

        [Fact]
        public void TranslationFileRules()
        {
            // A commented line is no entry, and an entry whose value is its key is dropped.
            Assert.Equal("# Note", texts["UI/Note"].Text);
            Assert.Equal("Same", texts["UI/Same"].Text);
            // So is the line the dumper writes for a text holding '=', which is no entry for "HP".
            Assert.Equal("HP", texts["UI/HP"].Text);
            // The first of two equal keys wins.
            Assert.Equal("ﻝﻭﺃ", texts["UI/Twice"].Text);
            // \t in a key stands for the game's tab.
            Assert.Equal("ﺏﺎﺗ ﻊﻣ", texts["UI/Tab"].Text);
        }
    }
}
