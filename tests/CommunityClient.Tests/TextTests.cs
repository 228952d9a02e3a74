/*
 * Text layout through RenderedText: one entry per character, wrapping at the width (at spaces, or
 * inside a word too long for a line), the callers' Html markup (span colour and font, center,
 * line break) laid out, and the hit area of a link. The fonts are small fixed-pitch fonts built
 * like the project's own: an AFont whose glyphs are ACharacters.
 */
using BELRIRA;
using BELRIRA.Assets;
using BELRIRA.Core.UI.Fonts;
using BELRIRA.Core.UI.Interfaces;
using BELRIRA.Core.UI.Text;
using Microsoft.Xna.Framework;
using Xunit;

namespace CommunityClient.Tests
{
    public class TextTests
    {
        class TestCharacter : ACharacter
        {
            internal TestCharacter(int width, int height) : base(AFont.Textures) { Width = width; Height = height; }
        }

        class TestFont : AFont
        {
            readonly TestCharacter _Glyph;
            internal TestFont(int width, int height, int baseline, int lineHeight)
            {
                _Glyph = new TestCharacter(width, height);
                Height = height;
                Baseline = baseline;
                LineHeight = lineHeight;
            }
            public override int Baseline { get; }
            public override int LineHeight { get; }
            public override string EffectName => "text";
            public override bool AlwaysAlphaBlend => false;
            public override ICharacter GetCharacter(char character) => _Glyph;
        }

        static TextTests()
        {
            // default: 6 px glyphs, lines of 10; large: 8 px glyphs, lines of 14.
            CoreBusAssets.Register(new CoreFontProvider()
                .AddAsset("default", new TestFont(6, 8, 7, 10))
                .AddAsset("large", new TestFont(8, 12, 10, 14)));
        }

        [Fact]
        public void WrapsAtTheLastSpaceThatFits()
        {
            var text = new RenderedText("aaaa bbbb cccc", 60);
            Assert.Equal(14, text.Length);
            Assert.Equal(new Vector2(0, 10), text[10].Position);
            Assert.Equal(20, text.Height);
            // The widest line ends at the last 'b', less its trailing pixel.
            Assert.Equal(53, text.Width);
        }

        [Fact]
        public void SplitsAWordLongerThanTheLineWithoutAddingCharacters()
        {
            var text = new RenderedText("aaaaaaaaaaaa", 30);
            Assert.Equal(12, text.Length);
            Assert.Equal(new Vector2(24, 0), text[4].Position);
            Assert.Equal(new Vector2(0, 10), text[5].Position);
        }

        [Fact]
        public void CaratAfterATrailingNewLineGoesToTheNextLine()
        {
            var text = new RenderedText("ab\n", 200);
            Assert.Equal(3, text.Length);
            Assert.Equal(10, text.Height);
            Assert.Equal(new Point(0, 10), text.GetPositionAtEndOfText());
        }

        [Fact]
        public void LaysOutCentredColouredSpanAndLineBreak()
        {
            var text = new RenderedText(Html.Build(Html.Center, Html.SpanLarge("ff0000"), "Hi", Html.SpanClose, Html.Break, "ok"), 100, false, false);
            Assert.Equal(5, text.Length);
            Assert.Equal(new Color(255, 0, 0), text[0].Hue);
            // "Hi" in the large font is 15 px wide, centred in 100.
            Assert.Equal(new Vector2(42, 0), text[0].Position);
            // The first line is as tall as the large font's line; "ok" is back in default white.
            Assert.Equal(new Vector2(44, 14), text[3].Position);
            Assert.Equal(Color.White, text[3].Hue);
            Assert.Equal(24, text.Height);
            Assert.Equal(100, text.Width);
        }

        [Fact]
        public void LinkAreaCoversTheLinkTextOnly()
        {
            var text = new RenderedText("go <a href='shop'>here</a>", 200);
            Assert.Equal("shop", text.Links.GetHREF(new Point(20, 3)));
            Assert.Null(text.Links.GetHREF(new Point(2, 3)));
        }
    }
}
