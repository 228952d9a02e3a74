/*
 * Lays out a string of HTML markup (the tags Html.Build writes: span, font, b, i, a, center, left,
 * right and br, with style attributes) and draws it. Setting Text parses the markup into one block
 * of atoms, one per character with the style it was written under, wraps the block at maxWidth
 * (unless noWrap) and renders it to RenderedTextChar entries: one entry per character of the text,
 * so an index into the text shown is an index into Chars. Width is the widest line when
 * collapseContent is set, else maxWidth. Links lists the areas of the text's <a href> links.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Core.HtmlParsing;
using BELRIRA.Core.UI.Text.Html;
using BELRIRA.Core.UI.Text.Html.Elements;
using BELRIRA.Core.UI.Text.Html.Styles;

namespace BELRIRA.Core.UI.Text
{
    public class RenderedText
    {
        private readonly int _MaxWidth;
        private readonly bool _CollapseContent;
        private readonly bool _NoWrap;
        private string _Text;
        private BlockElement _Root;

        internal RenderedTextChar[] Chars { get; private set; }
        internal HtmlLinkList Links { get; private set; }

        internal int Width => _Root.Width;
        internal int Height => _Root.Height;
        internal int Length => Chars.Length;
        internal RenderedTextChar this[int index] => Chars[index];

        internal string Text
        {
            get => _Text;
            set
            {
                if (value != _Text || _Root == null) Render(value);
            }
        }

        internal RenderedText(string text, int maxWidth = 200, bool collapseContent = true, bool noWrap = false)
        {
            _MaxWidth = maxWidth;
            _CollapseContent = collapseContent;
            _NoWrap = noWrap;
            Text = text;
        }

        private void Render(string text)
        {
            _Text = text;
            StyleState style = new StyleState();
            _Root = new BlockElement(style);
            HtmlParser parser = new HtmlParser(text);
            HtmlChunk chunk;
            while ((chunk = parser.ParseNext(true)) != null)
            {
                if (chunk.ChunkType == HtmlChunkType.Text)
                {
                    foreach (char c in chunk.Text) _Root.Children.Add(new CharacterElement(style, c));
                }
                else if (chunk.IsEndTag) style = style.Close(chunk.TagName);
                else if (chunk.TagName.ToLowerInvariant() == "br") _Root.Children.Add(new InternalLineBreakElement(style));
                else if (!chunk.IsVoidTag) style = new StyleState(style, new OpenTag(chunk));
            }
            int ascender = _Root.Style.Font.Baseline;
            _Root.Layout(_MaxWidth, !_NoWrap, _CollapseContent, ascender);
            Links = new HtmlLinkList();
            Chars = HtmlRenderer.RenderToChars(_Root, ascender, Links) ?? new RenderedTextChar[0];
        }

        /// <summary>
        /// Draws the part of the text that starts at (xScroll, yScroll) into destRectangle,
        /// clipped to its size; a hue multiplies the colours of the text.
        /// </summary>
        internal void Draw(IUIDisplayBatch batch, Rectangle destRectangle, int xScroll, int yScroll, Color? hue = null)
        {
            batch.DrawText(Chars, destRectangle, xScroll, yScroll, new Rectangle(xScroll, yScroll, destRectangle.Width, destRectangle.Height), hue);
        }

        /// <summary>
        /// Draws the whole text with its top left at position, unclipped.
        /// </summary>
        internal void Draw(IUIDisplayBatch batch, Point position, Color? hue = null)
        {
            batch.DrawText(Chars, new Rectangle(position.X, position.Y, Width, Height), 0, 0, new Rectangle(0, 0, short.MaxValue, short.MaxValue), hue);
        }

        /// <summary>
        /// Draws the whole text scaled from its top left at position, faded by alpha.
        /// </summary>
        internal void Draw(IUIDisplayBatch batch, Vector2 position, float scale, float alpha = 1f)
        {
            foreach (RenderedTextChar c in Chars)
            {
                if (c.Texture == null) continue;
                batch.DrawSprite(c.EffectName, c.Texture, new Vector3(position + c.Position * scale, 0), c.Size * scale, c.UV, c.Hue * alpha, c.Data, c.AsAlphaBlend, null, c.Skew * scale);
            }
        }

        /// <summary>
        /// Where a carat after the last character goes: behind it, or at the start of the next
        /// line when the text ends with a line break.
        /// </summary>
        internal Point GetPositionAtEndOfText()
        {
            if (Length == 0) return Point.Zero;
            RenderedTextChar last = Chars[Length - 1];
            AElement lastAtom = _Root.Children[_Root.Children.Count - 1];
            if (lastAtom.IsThisAtomALineBreak) return new Point(0, (int)last.Position.Y + lastAtom.LineHeight);
            return new Point((int)(last.Position.X + last.CharWidth), (int)last.Position.Y);
        }
    }
}
