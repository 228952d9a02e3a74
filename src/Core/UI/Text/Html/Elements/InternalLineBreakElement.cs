/*
 * The line break a <br> tag leaves in the text: a newline that ends its line like '\n' does, but
 * that the renderer turns into an empty marker entry rather than a glyph.
 */
using BELRIRA.Core.UI.Text.Html.Styles;

namespace BELRIRA.Core.UI.Text.Html.Elements
{
    public class InternalLineBreakElement : CharacterElement
    {
        internal InternalLineBreakElement(StyleState style) : base(style, '\n') { }
    }
}
