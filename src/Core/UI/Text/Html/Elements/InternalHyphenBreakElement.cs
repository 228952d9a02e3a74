/*
 * A hyphen character that the line breaker may always break at and treats as a line break, but not
 * as a breaking space. Because it is internal-only, the renderer skips it and emits nothing for
 * it.
 */
using BELRIRA.Core.UI.Text.Html.Styles;

namespace BELRIRA.Core.UI.Text.Html.Elements
{
    public class InternalHyphenBreakElement : CharacterElement
    {
        internal override bool CanBreakAtThisAtom
        {
            get { return true; }
        }

        internal override bool IsThisAtomABreakingSpace
        {
            get { return false; }
        }

        internal override bool IsThisAtomALineBreak
        {
            get { return true; }
        }

        internal override bool IsThisAtomInternalOnly
        {
            get { return true; }
        }

        internal InternalHyphenBreakElement(StyleState style) : base(style, '-') { }

        public override string ToString()
        {
            return "---";
        }
    }
}
