/*
 * Builds a bitmap font from a glyph-map description (.txt) and a pixel sheet (.png). The <font>
 * tag sets metrics, and <glyphmap> text or <glyph> tags map characters to cells of the sheet. Each
 * cell is reduced to a one-byte-per-pixel mask in a shared scratch array and measured for width.
 * It is then drawn eight times, once per combination of bold, outline and underline, into the
 * texture data held by the AFont base, with UVs recorded per style on the character.
 * BelriraFontCharacter does the per-pixel drawing, and GetCharacter falls back to '?'.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BELRIRA.Core;
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.HtmlParsing;
using BELRIRA.Core.UI.Fonts;
using BELRIRA.Core.UI.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BELRIRA.Assets.Fonts
{
    class BelriraFont : AFont
    {
        /// <summary>
        /// Shared scratch mask, so a glyph cell may hold at most 256 pixels, for example 16x16.
        /// Access to it is serialized with a lock.
        /// </summary>
        protected static readonly byte[] BitmapArray = new byte[256];
        protected readonly int _DefaultYOffset;
        protected readonly BelriraFontCharacter[] _Characters;

        public override string EffectName { get; }
        public override int Baseline { get; }
        public override int LineHeight { get; }
        public override bool AlwaysAlphaBlend { get; }

        /// <summary>
        /// Reads '&lt;filepath&gt;.txt' and '&lt;filepath&gt;.png'. Metrics start at the defaults
        /// below and persist across &lt;font&gt; tags, so a later tag inherits any value an earlier
        /// one set. Each &lt;font&gt; starts a new font, and only the last is returned. Glyph tags
        /// before any &lt;font&gt; throw, and a description with no &lt;font&gt; returns null.
        /// </summary>
        internal static BelriraFont CreateFromGlyphMap(string filepath, bool loadFromLPKFileSystem = true)
        {
            var glyphmap = CoreBusServices.Get<LPKFileSystem>().GetFileString(filepath + ".txt");
            var bitmap = BelriraTexture.FromFile(filepath + ".png", out int w, out int h);

            var html = new HtmlParser(glyphmap);
            HtmlChunk cur;
            BelriraFont current = null;
            int bmpIndex = 0;
            int height = 10;
            int baseline = 8;
            int yoffset = 0;
            int lineheight = 10;
            int charwidth = 10;
            int charheight = 10;
            while ((cur = html.ParseNext()) != null)
            {
                if (cur.ChunkType == HtmlChunkType.OpenTag)
                {
                    var tn = cur.TagName.ToLowerInvariant();
                    if (tn == "font")
                    {
                        CreateFromGlyphMap_ReadFontTag(cur, ref height, ref baseline, ref yoffset, ref lineheight, ref charwidth, ref charheight);
                        current = new BelriraFont("text", false, height, baseline, yoffset, lineheight);
                    }
                    else if (tn == "glyphmap")
                    {
                        if (current == null) { throw new Exception("Cannot interpret <glyphmap> outside of enclosing <font> tag."); }
                        CreateFromGlyphMap_ReadGlyphMap(current, html, bitmap, charwidth, charheight, w, bmpIndex);
                    }
                    else if (tn == "glyph")
                    {
                        if (current == null) { throw new Exception("Cannot interpret <glyph> outside of enclosing <font> tag."); }
                        CreateFromGlyphMap_ReadSingleGlyphTag(current, cur, bitmap, charwidth, charheight, w, bmpIndex);
                    }
                }
            }
            return current;
        }

        /// <summary>
        /// Any attribute other than the six known ones throws, and each value must parse as an
        /// integer.
        /// </summary>
        static void CreateFromGlyphMap_ReadFontTag(HtmlChunk chunk, ref int height, ref int baseline, ref int yoffset, ref int lineheight, ref int charwidth, ref int charheight)
        {
            foreach (DictionaryEntry p in chunk.Parameters)
            {
                switch (p.Key.ToString().ToLowerInvariant())
                {
                    case "height": height = int.Parse(p.Value.ToString()); break;
                    case "baseline": baseline = int.Parse(p.Value.ToString()); break;
                    case "yoffset": yoffset = int.Parse(p.Value.ToString()); break;
                    case "lineheight": lineheight = int.Parse(p.Value.ToString()); break;
                    case "charwidth": charwidth = int.Parse(p.Value.ToString()); break;
                    case "charheight": charheight = int.Parse(p.Value.ToString()); break;
                    default: throw new Exception(string.Format($"Unrecognized tag '{p.Key}' in <font> tag."));
                }
            }
        }

        /// <summary>
        /// Uses the text chunk right after &lt;glyphmap&gt;. Each line is a row of cells, and the
        /// character at column i of line n comes from cell (i, n). Lines are trimmed, so leading
        /// spaces do not shift columns and a trailing '\r' is dropped, but a space inside a line
        /// does take a cell.
        /// </summary>
        static void CreateFromGlyphMap_ReadGlyphMap(BelriraFont font, HtmlParser html, uint[] bitmap, int width, int height, int spanLength, int bmpIndex)
        {
            HtmlChunk nextChunk = html.ParseNext();
            var s = nextChunk.Text.Trim();
            if (nextChunk.ChunkType != HtmlChunkType.Text || string.IsNullOrEmpty(s)) { throw new Exception("Is <glyphmap> empty?"); }

            var lines = s.Split('\n');
            for (int line = 0; line < lines.Length; line++)
            {
                var str = lines[line].Trim();

                for (var i = 0; i < str.Length; i++)
                {
                    font.AddCharacterFromGlyphMap(str[i], bitmap, i, line, width, height, spanLength, bmpIndex);
                }
            }
        }

        /// <summary>
        /// The char attribute is one literal character or '#' plus a decimal code, so '#65' is 'A'.
        /// The bmp attribute is the cell as 'column,row'. An integer width attribute replaces Width
        /// only after all eight styles have been drawn and their UVs recorded with the measured
        /// width.
        /// </summary>
        static void CreateFromGlyphMap_ReadSingleGlyphTag(BelriraFont font, HtmlChunk html, uint[] bitmap, int width, int height, int spanLength, int bmpIndex)
        {
            char ch;
            var thisCharParam = html.GetParameter("char");
            if (thisCharParam.Length == 1) { ch = thisCharParam[0]; }
            else if (thisCharParam[0] == '#') { ch = (char)int.Parse(thisCharParam.Substring(1)); }
            else { throw new Exception("Could not parse thisCharParam == '" + thisCharParam + "'"); }

            var bmpPositionParam = html.GetParameter("bmp").Split(',');
            if (bmpPositionParam.Length != 2 || !int.TryParse(bmpPositionParam[0], out int x) || !int.TryParse(bmpPositionParam[1], out int y))
            {
                throw new Exception("Could not parse bmpPositionParam == '" + thisCharParam + "'");
            }

            font.AddCharacterFromGlyphMap(ch, bitmap, x, y, width, height, spanLength, bmpIndex);

            if (int.TryParse(html.GetParameter("width"), out int customWidth))
            {
                font.GetCharacter(ch).Width = customWidth;
            }
        }

        /// <summary>
        /// Copies a width x height cell starting at dataIndex, with rows spanLength apart; any
        /// nonzero source pixel becomes 1. maxWidth is the rightmost set column plus 2, so ink
        /// ending in column 5 measures 7 and an empty cell such as a space measures 2. The mask is
        /// cloned inside the lock so the next glyph cannot overwrite the caller's copy. Errors,
        /// including out-of-range reads, are rethrown with the index.
        /// </summary>
        static void RenderNewDataToBitmapArray(uint[] dataBitmap, int dataIndex, int width, int height, int spanLength, out byte[] bitmap, out int maxWidth)
        {
            if (width * height > BitmapArray.Length) { throw new Exception(string.Format($"Can't fit char of {width}x{height} in rendered bitmap array.")); }

            try
            {
                maxWidth = 0;
                lock (BitmapArray)
                {
                    Array.Clear(BitmapArray, 0, BitmapArray.Length);

                    for (var y = 0; y < height; y++)
                    {
                        for (var x = 0; x < width; x++)
                        {
                            if (dataBitmap[dataIndex + (y * spanLength) + (x)] != 0)
                            {
                                BitmapArray[(y * width) + (x)] = 1;
                                if (maxWidth < x) { maxWidth = x; }
                            }
                        }
                    }
                    maxWidth += 2;
                    bitmap = (byte[])BitmapArray.Clone();
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format($"BelriraFont.RenderNewDataToBitmapArray: failed at dataIndex {dataIndex}\n{e.Message}"), e);
            }
        }

        protected BelriraFont(string effectName, bool asAlphaBlend, int height, int baseline, int yoffset, int lineHeight)
        {
            EffectName = effectName;
            AlwaysAlphaBlend = asAlphaBlend;

            Height = height;
            Baseline = baseline;
            _DefaultYOffset = yoffset;
            LineHeight = lineHeight;

            _Characters = new BelriraFontCharacter[256];
        }

        /// <summary>
        /// Replaces any earlier glyph for the same character. The cell starts at column*width +
        /// row*height*spanLength + bmpIndex: with 10x12 cells on a 256-pixel-wide sheet, cell (3,
        /// 1) starts at 30 + 3072 = 3102. In the loop, bit 1 means bold, bit 2 outline and bit 4
        /// underline, covering all eight combinations.
        /// </summary>
        protected void AddCharacterFromGlyphMap(char charIndex, uint[] data, int x, int y, int width, int height, int spanLength, int bmpIndex)
        {
            var f = _Characters[charIndex] = new BelriraFontCharacter(charIndex, width, height, _DefaultYOffset, Textures);

            //  Create new data in the 1bpp sprite and measure actual width.
            RenderNewDataToBitmapArray(data, x * width + y * height * spanLength + bmpIndex, width, height, spanLength, out var charbmp, out int actualWidth);
            f.Width = actualWidth;

            for (int i = 0; i < 8; i++)
            {
                var isBold = (i & 1) != 0;
                var outline = (i & 2) != 0;
                var underline = (i & 4) != 0;

                //  Write data to the canvas of [i] to the bitmap stack
                RenderCharToFontTexture(f, charbmp, width, height, isBold, outline, underline);
            }
        }

        /// <summary>
        /// Each slot is Height + 2 tall. If TX plus the slot width would reach TEXTURE_STRIDE, TX
        /// returns to 0 and TY moves down by TMAXH + 1. If TY + TMAXH would then reach
        /// TEXTURE_STRIDE, FinalizeFont is called and TMAXH reset before drawing. The style's UV is
        /// stored with Textures.Count as its texture index, then TX advances by the slot width.
        /// </summary>
        protected void RenderCharToFontTexture(BelriraFontCharacter ch, byte[] data, int width, int height, bool bold, bool outline, bool underline)
        {
            int charWidth = ch.Width + GetExtraWidth(bold, outline, underline); // charWidth included 1-px space
            int charHeight = Height + 2;

            if (charHeight > TMAXH) { TMAXH = charHeight; }

            if (TX + charWidth >= TEXTURE_STRIDE)
            {
                TX = 0;
                TY += TMAXH + 1;
                TMAXH = charHeight;
            }

            if (TY + TMAXH >= TEXTURE_STRIDE) { FinalizeFont(); TMAXH = 0; }

            ch.WriteToFontTexture(TextureData, data, width, TX, TY, TEXTURE_STRIDE, TEXTURE_STRIDE, Baseline, bold, outline, underline);
            HasTextureData = true;

            if (outline)
            {
                // Outlined glyphs also paint the row above the glyph, so their UV starts one pixel
                // higher.
                ch.SetUV(bold, outline, underline, Textures.Count, new Vector2(charWidth, charHeight), new Vector4(TX, TY - 1, TX + charWidth, TY - 1 + charHeight) / TEXTURE_STRIDE);
            }
            else
            {
                ch.SetUV(bold, outline, underline, Textures.Count, new Vector2(charWidth, charHeight), new Vector4(TX, TY, TX + charWidth, TY + charHeight) / TEXTURE_STRIDE);
            }

            TX += charWidth;
        }

        /// <summary>
        /// Pixels added to the measured width: 1 plain, 2 when bold, 3 when outlined with or
        /// without bold; underline adds nothing. A measured width of 7 becomes 8, 9 or 10.
        /// </summary>
        int GetExtraWidth(bool bold, bool outline, bool underline)
        {
            int r = 1;
            if (bold || outline) { r += 1; }
            if (outline) { r += 1; }
            return r;
        }

        /// <summary>
        /// Codes past 255, and codes with no glyph, map to '?'. If the font has no '?' either, the
        /// result is null.
        /// </summary>
        public override ICharacter GetCharacter(char character)
        {
            if (character < 0 || character >= _Characters.Length) { character = '?'; }
            if (_Characters[character] == null) { character = '?'; }
            return _Characters[character];
        }
    }

    /// <summary>
    /// One glyph of a font, drawn by WriteToFontTexture into a canvas it shares with other glyphs.
    /// SetUV, inherited from ACharacter, stores a UV for each style.
    /// </summary>
    public class BelriraFontCharacter : ACharacter
    {
        internal readonly char Letter;
        int _XOffset, _YOffset;

        public override int XOffset(bool isItalic) { return _XOffset + base.XOffset(isItalic); }
        public override int YOffset() { return _YOffset; }

        internal BelriraFontCharacter(char letter, int width, int height, int yoffset, IList<BelriraTexture> textures)
            : base(textures)
        {
            Letter = letter;
            Width = width;
            Height = height;
            _YOffset = yoffset;
        }

        internal BelriraFontCharacter SetExtraWidth(int value) { ExtraWidth = value; return this; }
        internal BelriraFontCharacter SetXOffset(int value) { _XOffset = value; return this; }
        internal BelriraFontCharacter SetYOffset(int value) { _YOffset = value; return this; }

        /// <summary>
        /// Draws each set mask pixel offset by (dx + XOffset(false), dy), skipping rows at or past
        /// maxHeight. The underline runs baseLine + 2 rows below dy and is Width + 1 pixels long,
        /// or Width + 2 when bold. It leaves pixels already in the glyph colour unchanged, so the
        /// glyph stays visible.
        /// </summary>
        internal void WriteToFontTexture(uint[] canvas, byte[] pixeldata, int srcw, int dx, int dy, int lineStride, int maxHeight, int baseLine, bool isBold, bool isOutlined, bool isUnderlined)
        {
            uint color = 0xFF0000FF;

            for (int y = 0; y < Height && (y + dy) < maxHeight; y++)
            {
                for (var x = 0; x < srcw; x++)
                {
                    if (pixeldata[srcw * y + x] != 0)
                    {
                        WriteToFontTexture_FillPoint(canvas, pixeldata, srcw, lineStride, isBold, isOutlined, color, y, dy, dx + XOffset(false), x);
                    }
                }
            }

            if (isUnderlined)
            {
                int underlineStart = dy + baseLine + 2;
                int position = lineStride * underlineStart + dx;
                for (int i = 0, size = 1 + (isBold ? Width + 1 : Width); i < size; i++)
                {
                    if (canvas[position] != color)
                    {
                        canvas[position] = 0xFFFF0000;
                    }
                    position++;
                }
            }
        }

        /// <summary>
        /// Unstyled pixels write one canvas pixel, and bold also writes its right neighbour.
        /// Outlined pixels shift the glyph one column right and fill the empty pixels of the
        /// surrounding 3-column block (4 when bold) over rows -1 to 1 with the outline colour,
        /// without overwriting the glyph. In bold outline, the column left of the first pixel of a
        /// run is set to the outline colour even if already written.
        /// </summary>
        void WriteToFontTexture_FillPoint(uint[] canvas, byte[] pixeldata, int srcw, int lineStride, bool isBold, bool isOutlined, uint color, int y, int dy, int dx, int x)
        {
            var position = lineStride * (y + dy) + dx + x;
            var offsetPosition = srcw * y + x;

            if (isOutlined)
            {
                for (int ty = -1; ty <= 1; ty++)
                {
                    var p = position + ty * lineStride;

                    if (canvas[p] == 0) { canvas[p] = 0xFF00FF00; }

                    if (ty == 0)
                    {
                        if (isBold)
                        {
                            if (offsetPosition > 0 && pixeldata[offsetPosition - 1] == 0)
                            {
                                canvas[p] = 0xFF00FF00;
                                canvas[p + 1] = color;
                            }
                            else { canvas[p + 1] = color; }
                            canvas[p + 2] = color;
                        }
                        else
                        {
                            canvas[p + 1] = color;
                        }
                    }
                    else if (canvas[p + 1] == 0) { canvas[p + 1] = 0xFF00FF00; }

                    if (canvas[p + 2] == 0) { canvas[p + 2] = 0xFF00FF00; }
                    if (isBold && canvas[p + 3] == 0) { canvas[p + 3] = 0xFF00FF00; }
                }
            }
            else
            {
                canvas[position] = color;
                if (isBold) { canvas[position + 1] = color; }
            }
        }

        public override string ToString()
        {
            return $"'{Letter}' ({Width}px)";
        }
    }
}
