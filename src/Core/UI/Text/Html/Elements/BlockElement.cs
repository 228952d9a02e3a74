/*
 * A block of atoms that Layout wraps into lines. Atoms go left to right; a line ends after a line
 * break, or, when an atom would cross the wrap width, after the line's last break opportunity (the
 * rest of the word moves down). A word wider than the whole line is split by an internal hyphen
 * break, which takes no character of its own. Atoms of one line share a baseline, set by the
 * highest font on it, and the line is as tall as its tallest line height. Each line is then moved
 * right as its first atom's alignment asks. The block is as wide as its widest line when its
 * content collapses, else as wide as maxWidth; a single atom wider than the wrap width sets
 * Err_Cant_Fit_Children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELRIRA.Core.UI.Text.Html.Styles;

namespace BELRIRA.Core.UI.Text.Html.Elements
{
    public class BlockElement : AElement
    {
        internal readonly List<AElement> Children = new List<AElement>();
        internal bool Err_Cant_Fit_Children;

        internal BlockElement(StyleState style) : base(style) { }

        internal string GetStringOfFirstChildren(int count)
        {
            return string.Concat(Children.Take(count));
        }

        /// <summary>
        /// Lays the children out. With wrap off, lines end only at line breaks. The ascender is
        /// added to every Layout_Y, so the renderer, which takes it off again, gets each atom's top.
        /// </summary>
        internal void Layout(int maxWidth, bool wrap, bool collapseContent, int ascender)
        {
            int wrapWidth = wrap ? maxWidth : int.MaxValue;
            List<int> lineStarts = new List<int> { 0 };
            // The first line starts at the text indent of its first atom.
            int x = Children.Count > 0 ? Children[0].Style.Indent : 0;
            int lastBreak = -1;
            for (int i = 0; i < Children.Count; i++)
            {
                AElement atom = Children[i];
                int lineStart = lineStarts[lineStarts.Count - 1];
                if (!atom.IsThisAtomABreakingSpace && !atom.IsThisAtomALineBreak && x + atom.GetWidth(true) > wrapWidth)
                {
                    if (i == lineStart)
                    {
                        Err_Cant_Fit_Children = true;
                    }
                    else if (lastBreak < lineStart)
                    {
                        // No break in this line: split the word here, then place the hyphen break.
                        Children.Insert(i--, new InternalHyphenBreakElement(atom.Style));
                        continue;
                    }
                    else
                    {
                        // Move the atoms after the last break to a new line, then place this atom again.
                        lineStarts.Add(lastBreak + 1);
                        x = 0;
                        for (int k = lastBreak + 1; k < i; k++)
                        {
                            Children[k].Layout_X = x;
                            x += Children[k].Width;
                        }
                        i--;
                        continue;
                    }
                }
                atom.Layout_X = x;
                x += atom.Width;
                if (atom.CanBreakAtThisAtom) lastBreak = i;
                if (atom.IsThisAtomALineBreak)
                {
                    lineStarts.Add(i + 1);
                    x = 0;
                }
            }
            lineStarts.Add(Children.Count);

            int y = 0;
            int[] lineWidths = new int[lineStarts.Count - 1];
            for (int l = 0; l < lineWidths.Length; l++)
            {
                int baseline = 0, lineHeight = 0;
                for (int k = lineStarts[l]; k < lineStarts[l + 1]; k++)
                {
                    AElement atom = Children[k];
                    baseline = Math.Max(baseline, atom.Style.Font.Baseline);
                    lineHeight = Math.Max(lineHeight, atom.LineHeight);
                    // Trailing spaces and breaks hang past the end of the line.
                    if (!atom.IsThisAtomABreakingSpace && !atom.IsThisAtomALineBreak) lineWidths[l] = atom.Layout_X + atom.GetWidth(true);
                }
                for (int k = lineStarts[l]; k < lineStarts[l + 1]; k++)
                {
                    Children[k].Layout_Y = y + baseline - Children[k].Style.Font.Baseline + ascender;
                }
                y += lineHeight;
            }

            Width = collapseContent ? (lineWidths.Length > 0 ? lineWidths.Max() : 0) : maxWidth;
            Height = y;

            for (int l = 0; l < lineWidths.Length; l++)
            {
                if (lineStarts[l] == lineStarts[l + 1]) continue;
                Alignments alignment = Children[lineStarts[l]].Style.Alignment;
                int shift = alignment == Alignments.Center ? (Width - lineWidths[l]) / 2 : alignment == Alignments.Right ? Width - lineWidths[l] : 0;
                for (int k = lineStarts[l]; k < lineStarts[l + 1]; k++)
                {
                    Children[k].Layout_X += shift;
                }
            }
        }
    }
}
