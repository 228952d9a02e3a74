/*
 * Base of every atom of laid-out HTML text: a character, a break, an image or a nested block. It
 * keeps the style it was parsed under and the position the block layout gives it (Layout_X from the
 * left of the block, Layout_Y the atom's top shifted down by the block's ascender). The virtual
 * members tell the line breaker how wide and tall the atom is and where a line may break.
 */
using BELRIRA.Core.UI.Text.Html.Styles;

namespace BELRIRA.Core.UI.Text.Html.Elements
{
    public abstract class AElement
    {
        internal readonly StyleState Style;
        internal int Layout_X;
        internal int Layout_Y;

        internal virtual int Width { get; set; }
        internal virtual int Height { get; set; }
        internal virtual int LineHeight => Height;

        internal virtual bool CanBreakAtThisAtom => false;
        internal virtual bool IsThisAtomABreakingSpace => false;
        internal virtual bool IsThisAtomALineBreak => false;
        internal virtual bool IsThisAtomInternalOnly => false;

        /// <summary>
        /// The width the atom takes when it ends a line; by default its full width.
        /// </summary>
        internal virtual int GetWidth(bool isLastElement) => Width;

        internal AElement(StyleState style)
        {
            Style = style;
        }
    }
}
