/*
 * Models one character of laid-out text, deriving its size from the current style's font and the
 * glyph it maps to. It also tells the line breaker where breaks are allowed: spaces and newlines
 * may break, only a space counts as a breaking space, and only a newline forces a line break.
 */
using BELRIRA.Core.UI.Interfaces;
using BELRIRA.Core.UI.Text.Html.Styles;

namespace BELRIRA.Core.UI.Text.Html.Elements
{
    public class CharacterElement : AElement
    {
        internal char Character;
        internal override int Width
        {
            get
            {
                // Control characters below space, including newline, take no width.
                if (Character < ' ') return 0;

                ICharacter g = Style?.Font?.GetCharacter(Character);
                // The width is glyph width plus extra width, plus one for bold; for example 6 + 1
                // + 1 = 8. A missing style, font or glyph gives 0.
                int count = (g != null) ? g.Width + g.ExtraWidth + ((Style.IsBold == true) ? 1 : 0) : 0;

                return count;
            }
            // Assignments are ignored; the width is always derived from the glyph.
            set { }
        }

        internal override int GetWidth(bool isLastElement)
        {
            // On the last element, non-outlined glyphs drop one pixel, so 8 becomes 7; a zero
            // width stays 0.
            return (isLastElement && Width > 0 && Style?.IsOutlined == false) ? Width - 1 : Width;
        }

        internal override int Height
        {
            get { return Style.Font.Height; }
            set { }
        }

        internal override int LineHeight
        {
            get { return Style.Font.LineHeight; }
        }

        internal int XOffset
        {
            get { return (Character < ' ') ? 0 : Style.Font.GetCharacter(Character).XOffset(Style.IsItalic); }
        }

        internal override bool CanBreakAtThisAtom
        {
            get
            {
                if (Character == ' ' || Character == '\n') return true;
                return false;
            }
        }
        internal override bool IsThisAtomABreakingSpace
        {
            get
            {
                if (Character == ' ') return true;
                return false;
            }
        }

        internal override bool IsThisAtomALineBreak
        {
            get
            {
                if (Character == '\n') return true;
                return false;
            }
        }

        internal CharacterElement(StyleState style, char c)
            : base(style)
        {
            Character = c;
        }

        public override string ToString()
        {
            return IsThisAtomALineBreak ? "\\n" : Character.ToString();
        }
    }
}
