/*
 * Flattens a laid-out block tree into one array of render entries. It walks the children
 * depth-first and recurses into nested blocks, so every entry lands in a single list in document
 * order. Each atom's position is its layout position, shifted right by the glyph's X offset and up
 * by the ascender. Characters become glyph entries, break atoms become empty marker entries, and
 * images get their draw area set. Any atom whose style is a link adds its rectangle to the link
 * list. One static buffer is reused under a lock, so calls never interleave.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BELRIRA.Core.HtmlParsing;
using BELRIRA.Core.UI.Interfaces;
using BELRIRA.Core.UI.Text.Html.Elements;
using BELRIRA.Core.UI.Text.Html.Styles;
using BELRIRA.Assets;

namespace BELRIRA.Core.UI.Text.Html
{
    internal static class HtmlRenderer
    {
        /// <summary>
        /// Shared across calls; it is cleared at the start of each render and copied out with
        /// ToArray, so callers never hold the buffer itself.
        /// </summary>
        private static readonly List<RenderedTextChar> _Chars = new List<RenderedTextChar>();

        // Only executes within a lock
        internal static RenderedTextChar[] RenderToChars(BlockElement root, int ascender, HtmlLinkList links)
        {
            lock (_Chars)
            {
                // An empty or zero-sized root yields an empty array, while the fit-error case
                // below yields null.
                if (root == null || (root.Width == 0 && root.Height == 0)) return new RenderedTextChar[0];

                if (root.Err_Cant_Fit_Children)
                {
                    BELRIRA.Core.Utilities.Tracer.Error("HtmlRenderer: Block can't fit children, text is \"" + root.GetStringOfFirstChildren(20) + "\".");
                    return null;
                }
                _Chars.Clear();
                DoRenderBlock(root, ascender, links, root.Width, root.Height, _Chars);
                return _Chars.ToArray();
            }
        }

        private static void DoRenderBlock(BlockElement root, int ascender, HtmlLinkList links, int width, int height, List<RenderedTextChar> chars = null)
        {
            foreach (AElement atom in root.Children)
            {
                int nextX = atom.Layout_X + ( ( atom as CharacterElement )?.XOffset ?? 0 );
                // Example: Layout_Y 30 with ascender 12 gives 18.
                int nextY = atom.Layout_Y - ascender;
                StyleState nextStyle = atom.Style;

                // Atoms marked internal-only produce no entry and no link area.
                if (!atom.IsThisAtomInternalOnly)
                {
                    if (atom is InternalLineBreakElement || atom is InternalHyphenBreakElement)
                    {
                        // Break markers carry only a position: no font, no texture, zero size and
                        // zero width and height.
                        chars.Add(new RenderedTextChar(null, new Vector2(nextX, nextY), null, Vector2.Zero, Vector4.Zero, Color.White,
                        false, false, 0, 0));
                    }
                    else
                    {
                        if (atom is CharacterElement)
                        {
                            CharacterElement chr = (CharacterElement)atom;
                            IFont font = nextStyle.Font;
                            if (atom.IsThisAtomALineBreak)
                            {
                                // get the space UV
                                font.GetCharacter(' ').GetUV(nextStyle.IsBold, false, nextStyle.DrawOutline, nextStyle.IsUnderlined, out BelriraTexture t, out Vector2 position, out Vector4 uv);
                                // Zeroing the size's X leaves a newline entry with the space
                                // glyph's texture but no drawn width, while it still carries the
                                // atom's width and line height.
                                position.X = 0;

                                // add reference
                                chars.Add(new RenderedTextChar(font, new Vector2(nextX, nextY), t, position, uv, nextStyle.Color, nextStyle.DrawOutline, nextStyle.IsUnderlined, atom.Width, atom.LineHeight));
                            }
                            else chars.Add(new RenderedTextChar(new Vector2(nextX, nextY), chr, nextStyle, font.AlwaysAlphaBlend));
                        }
                        else if (atom is ImageElement)
                        {
                            ImageElement img = (ImageElement)atom;
                            img.AssociatedImage.Area = new Rectangle(nextX, nextY, img.Width, img.Height);
                            if (nextStyle.IsHREF)
                            {
                                links.AddLink(nextStyle, new Rectangle(nextX, nextY, atom.Width, atom.Height));
                                img.AssociatedImage.LinkIndex = links.Count;
                            }
                        }
                        else if (atom is BlockElement)
                        {
                            // Nested blocks append into the same list, so the output stays flat.
                            DoRenderBlock((BlockElement)atom, ascender, links, width, height, chars);
                        }

                        // entire block links
                        if (nextStyle.IsHREF && !(atom is ImageElement))
                        {
                            // Runs for every emitted atom except images, which add their own area
                            // above, adding its whole layout box as a link area.
                            links.AddLink(nextStyle, new Rectangle(nextX, nextY, atom.Width, atom.Height));
                        }
                    }
                }
            }
        }
    }
}
