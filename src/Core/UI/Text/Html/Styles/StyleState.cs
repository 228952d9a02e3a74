/*
 * The text style in force at one point of an HTML string: font, colour, bold, italic, underline,
 * outline, link address, alignment and first-line indent. The root state is the "default" font
 * (or the backup font while that is not loaded) in white, so a hue given at draw time tints it.
 * Each opening tag makes a new state from the one around it: b and i set bold and italic, a sets
 * the link address from href, left, center and right the alignment, and any tag's style attribute
 * is read as CSS (color: #rgb, #rrggbb or a name; font: a font name; text-decoration: none,
 * underline or outline; text-indent: pixels). Every atom keeps the state it was parsed under, and
 * a closing tag returns to the state that was in force before its opening tag.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Core.UI.Interfaces;
using BELRIRA.Core.Utilities;

namespace BELRIRA.Core.UI.Text.Html.Styles
{
    internal class StyleState
    {
        internal readonly StyleState Parent;
        internal readonly OpenTag Tag;

        internal IFont Font { get; private set; }
        internal Color Color { get; private set; } = Color.White;
        internal string HREF { get; private set; }
        internal Alignments Alignment { get; private set; }
        internal int Indent { get; private set; }

        private StyleValue _Bold, _Italic, _Underlined, _Outlined;

        internal bool IsBold => _Bold == StyleValue.True;
        internal bool IsItalic => _Italic == StyleValue.True;
        internal bool IsUnderlined => _Underlined == StyleValue.True;
        internal bool IsOutlined => _Outlined == StyleValue.True;
        internal bool IsHREF => HREF != null;

        /// <summary>
        /// A font whose glyphs already carry an outline is not outlined again.
        /// </summary>
        internal bool DrawOutline => IsOutlined && !Font.HasBuiltInOutline;

        internal StyleState()
        {
            Font = CoreBusAssets.GetAsset<IFont>("default", false, true);
        }

        internal StyleState(StyleState parent, OpenTag tag)
        {
            Parent = parent;
            Tag = tag;
            Font = parent.Font;
            Color = parent.Color;
            HREF = parent.HREF;
            Alignment = parent.Alignment;
            Indent = parent.Indent;
            _Bold = parent._Bold;
            _Italic = parent._Italic;
            _Underlined = parent._Underlined;
            _Outlined = parent._Outlined;

            switch (tag.TagName.ToLowerInvariant())
            {
                case "b": _Bold = StyleValue.True; break;
                case "i": _Italic = StyleValue.True; break;
                case "a": HREF = tag.oParams["href"] as string ?? string.Empty; break;
                case "left": Alignment = Alignments.Left; break;
                case "center": Alignment = Alignments.Center; break;
                case "right": Alignment = Alignments.Right; break;
            }
            if (tag.oParams["style"] is string css)
            {
                ApplyCss(css);
            }
        }

        /// <summary>
        /// The state before the innermost open tag of this name; this state when no such tag is open.
        /// </summary>
        internal StyleState Close(string tagName)
        {
            for (StyleState s = this; s.Tag != null; s = s.Parent)
            {
                if (string.Equals(s.Tag.TagName, tagName, System.StringComparison.OrdinalIgnoreCase)) return s.Parent;
            }
            return this;
        }

        private void ApplyCss(string css)
        {
            foreach (string declaration in css.Split(';'))
            {
                string[] pair = declaration.Split(':');
                if (pair.Length != 2) continue;
                string value = pair[1].Trim();
                switch (pair[0].Trim().ToLowerInvariant())
                {
                    case "color":
                        Color = value.StartsWith("#") ? HueUtility.ColorFromHexString(value.Substring(1)) : HueUtility.ColorFromName(value) ?? Color;
                        break;
                    case "font":
                        Font = CoreBusAssets.GetAsset<IFont>(value, false, true) ?? Font;
                        break;
                    case "text-decoration":
                        _Underlined = value == "underline" ? StyleValue.True : StyleValue.False;
                        _Outlined = value == "outline" ? StyleValue.True : StyleValue.False;
                        break;
                    case "text-indent":
                        if (int.TryParse(value, out int indent)) Indent = indent;
                        break;
                }
            }
        }
    }
}
