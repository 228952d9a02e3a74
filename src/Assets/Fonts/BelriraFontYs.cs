/*
 * The bitmap font of a Fonts.bin file (the kernel's backup font ./Content/Fonts.bin, and each
 * game's Data\Fonts.bin). The file is a strip of 1-bit glyphs, 8 pixels wide and height rows high:
 * row y of glyph i is the byte at y * stride + i, its high bit the leftmost pixel. The glyphs are
 * the printable ASCII characters from ' ' to '~' in order, '#' left out; AddHash draws that one.
 * Each glyph's width is measured from its pixels, and it is drawn into the shared font canvas in
 * every bold, outline and underline variant, like the glyph-map fonts.
 */
namespace BELRIRA.Assets.Fonts
{
    class BelriraFontYs : BelriraFont
    {
        const int GlyphWidth = 8;

        internal BelriraFontYs(byte[] data, int height, int baseline, int lineHeight, int count, int stride)
            : base("text", false, height, baseline, 0, lineHeight)
        {
            var pixels = new uint[stride * GlyphWidth * height];
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < stride * GlyphWidth; x++)
                {
                    if ((data[y * stride + x / GlyphWidth] & (0x80 >> (x % GlyphWidth))) != 0)
                    {
                        pixels[y * stride * GlyphWidth + x] = 1;
                    }
                }
            }

            var ch = ' ';
            for (var i = 0; i < count; i++, ch++)
            {
                if (ch == '#') { ch++; }
                AddCharacterFromGlyphMap(ch, pixels, i, 0, GlyphWidth, height, stride * GlyphWidth, 0);
            }
        }

        /// <summary>
        /// Draws '#': two upright strokes and two crossing bars, 5 pixels wide, ending at the
        /// baseline.
        /// </summary>
        internal BelriraFontYs AddHash()
        {
            var pixels = new uint[GlyphWidth * Height];
            for (var y = System.Math.Max(0, Baseline - 5); y < Baseline; y++)
            {
                var bar = (Baseline - y) % 2 == 0;
                for (var x = 0; x < 5; x++)
                {
                    if (bar || x == 1 || x == 3) { pixels[y * GlyphWidth + x] = 1; }
                }
            }
            AddCharacterFromGlyphMap('#', pixels, 0, 0, GlyphWidth, Height, GlyphWidth, 0);
            return this;
        }
    }
}
