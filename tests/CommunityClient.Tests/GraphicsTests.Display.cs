/*
 * The graphics rules that wait for the display cluster to join the client's build: the placeholder
 * font file that the kernel loads as the backup font gives a glyph for every printable character,
 * draws '#' itself and falls back to '?'.
 */
using System;
using System.IO;
using BELRIRA.Assets.Fonts;
using Xunit;

namespace CommunityClient.Tests
{
	public partial class GraphicsTests
	{
		[Fact]
		public void PlaceholderFontHasEveryPrintableGlyphAndFallsBackToQuestionMark()
		{
			byte[] data = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Content", "Fonts.bin"));
			BelriraFontYs font = new BelriraFontYs(data, 7, 5, 8, 94, 94).AddHash();

			for (char c = ' '; c <= '~'; c++)
			{
				Assert.Equal(c, ((BelriraFontCharacter)font.GetCharacter(c)).Letter);
			}
			Assert.Equal('?', ((BelriraFontCharacter)font.GetCharacter('\u00e9')).Letter);
			// A glyph measures its rightmost pixel plus 2: 2 for the blank space, 6 for the 5-wide
			// placeholder box and for the '#' AddHash draws.
			Assert.Equal((2, 6, 6), (font.GetCharacter(' ').Width, font.GetCharacter('A').Width, font.GetCharacter('#').Width));
		}
	}
}
