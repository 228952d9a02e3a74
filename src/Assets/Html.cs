/*
 * Builds HTML-like markup strings whose style attribute carries color, font size, outline and
 * indent keys, plus fixed tag and date-format constants. Every span helper and constant returns
 * only an opening tag, so callers append SpanClose once per span, often joining the pieces with
 * Build. The Color overloads turn the color into hex text with Colors.GetHexFromColor and pass it
 * to the string overloads, so both forms produce the same markup.
 */
using System;
using Microsoft.Xna.Framework;
using BELRIRA.Core.Extensions;

namespace BELRIRA.Assets
{
    internal static class Html
    {
        /// <summary>
        /// string.Join over an object array calls ToString on each element and writes null elements
        /// as empty text, with no separator. For example, Build(SpanSmallFff, 12, SpanClose) gives
        /// "&lt;span style='font: small; color: #fff;'&gt;12&lt;/span&gt;".
        /// </summary>
        internal static string Build(params object[] args)
        {
            return string.Join(string.Empty, args);
        }

        /// <summary>
        /// The color is written straight after '#', so pass hex digits without a leading '#'.
        /// Outline adds a text-decoration key. Indent is written only when it is positive, with no
        /// unit and no closing semicolon: Span("ddd", true, 3) gives "&lt;span style='color: #ddd;
        /// text-decoration: outline; text-indent: 3'&gt;", and an indent of 0 or less adds nothing.
        /// </summary>
        internal static string Span(string color, bool outline = false, int indent = 0)
        {
            return "<span style='color: #" + color + ";" +
                (outline ? " text-decoration: outline;" : string.Empty) +
                ((indent > 0) ? " text-indent: " + indent : string.Empty) +
                "'>";
        }

        /// <summary>
        /// The alpha argument passed to GetHexFromColor is fixed at 1f. After conversion the string
        /// overload builds the tag, so outline and indent behave the same as there.
        /// </summary>
        internal static string Span(Color color, bool outline = false, int indent = 0)
        {
            return Span(Colors.GetHexFromColor(color, 1f), outline, indent);
        }

        /// <summary>
        /// Same layout as the string Span but fixes the font key to newdefault and has no indent
        /// option.
        /// </summary>
        internal static string SpanNewDefault(string color, bool outline = false)
        {
            return "<span style='color: #" + color + "; font: newdefault;" +
                (outline ? " text-decoration: outline;" : string.Empty) +
                "'>";
        }

        /// <summary>
        /// Small-font opener. Like SpanNewDefault, it has no indent and adds the outline key only
        /// on request.
        /// </summary>
        internal static string SpanSmall(string color, bool outline = false)
        {
            return "<span style='color: #" + color + "; font: small;" +
                (outline ? " text-decoration: outline;" : string.Empty) +
                "'>";
        }

        internal static string SpanSmall(Color color, bool outline = false)
        {
            return SpanSmall(Colors.GetHexFromColor(color, 1f), outline);
        }

        /// <summary>
        /// Large-font opener. SpanLargeMid and SpanLargeRear also reach this method through the
        /// Color overload.
        /// </summary>
        internal static string SpanLarge(string color, bool outline = false)
        {
            return "<span style='color: #" + color + "; font: large;" +
                (outline ? " text-decoration: outline;" : string.Empty) +
                "'>";
        }

        internal static string SpanLarge(Color color, bool outline = false)
        {
            return SpanLarge(Colors.GetHexFromColor(color, 1f), outline);
        }

        /// <summary>
        /// Without a backdrop, the color falls back to a fixed gray of 85 per channel (127 - 42).
        /// With a backdrop, it is Colors.ModifyColor(backdrop, 0.8f). Outline is always off.
        /// </summary>
        internal static string SpanLargeMid(Color? backdrop = null)
        {
            return SpanLarge(backdrop.HasValue ?
                Colors.ModifyColor(backdrop.Value, 0.8f) :
                new Color(127 - 42, 127 - 42, 127 - 42), false);
        }

        /// <summary>
        /// Counterpart of SpanLargeMid with factor 1.1f instead of 0.8f, and a fallback gray of 136
        /// per channel (127 + 9).
        /// </summary>
        internal static string SpanLargeRear(Color? backdrop = null)
        {
            return SpanLarge(backdrop.HasValue ?
                Colors.ModifyColor(backdrop.Value, 1.1f) :
                new Color(127 + 9, 127 + 9, 127 + 9));
        }

        /// <summary>
        /// "<b>"
        /// </summary>
        internal static readonly string Bold = "<b>";

        /// <summary>
        /// "<br/>"
        /// </summary>
        internal static readonly string Break = "<br/>";

        /// <summary>
        /// "<center>"
        /// </summary>
        internal static readonly string Center = "<center>";

        /// <summary>
        /// "<i>"
        /// </summary>
        internal static readonly string Emphasis = "<i>";

        /// <summary>
        /// "<left>"
        /// </summary>
        internal static readonly string Left = "<left>";

        /// <summary>
        /// "<right>"
        /// </summary>
        internal static readonly string Right = "<right>";

        /// <summary>
        /// These default-font openers write text-decoration: none explicitly, while the helper
        /// methods leave the key out when outline is false.
        /// </summary>
        internal static readonly string SpanDefault000 = "<span style='font: default; color: #000; text-decoration: none;'>";
        internal static readonly string SpanOldDefault111 = "<span style='font: olddefault; color: #111; text-decoration: none;'>";
        internal static readonly string SpanDefault111 = "<span style='font: default; color: #111; text-decoration: none;'>";
        internal static readonly string SpanDefault444 = "<span style='font: default; color: #444; text-decoration: none;'>";
        internal static readonly string SpanDefault666 = "<span style='font: default; color: #666; text-decoration: none;'>";
        /// <summary>
        /// Unlike its neighbours, this opener sets font: large and an outline despite its Default
        /// prefix.
        /// </summary>
        internal static readonly string SpanDefault888Outline = "<span style='font: large; color: #888; text-decoration: outline;'>";
        internal static readonly string SpanDefaultDdd = "<span style='font: default; color: #ddd; text-decoration: none;'>";
        internal static readonly string SpanDefaultEee = "<span style='font: default; color: #eee; text-decoration: none;'>";
        internal static readonly string SpanDefaultFff = "<span style='font: default; color: #fff; text-decoration: none;'>";
        internal static readonly string SpanDefaultEeeOutline = "<span style='font: default; color: #eee; text-decoration: outline;'>";
        internal static readonly string SpanDefaultFffOutline = "<span style='font: default; color: #fff; text-decoration: outline;'>";

        /// <summary>
        /// Large-font constants with fixed colors. The three-digit colors use CSS short hex form,
        /// and the gold entry uses six digits.
        /// </summary>
        internal static readonly string SpanLarge000 = "<span style='font: large; color: #000; text-decoration: none;'>";
        internal static readonly string SpanLarge111 = "<span style='font: large; color: #111; text-decoration: none;'>";
        internal static readonly string SpanLarge222 = "<span style='font: large; color: #222; text-decoration: none;'>";
        internal static readonly string SpanLargeAae = "<span style='font: large; color: #aae; text-decoration: none;'>";
        internal static readonly string SpanLargeCcc = "<span style='font: large; color: #ccc; text-decoration: none;'>";
        internal static readonly string SpanLargeDdd = "<span style='font: large; color: #ddd; text-decoration: none;'>";
        internal static readonly string SpanLargeEee = "<span style='font: large; color: #eee; text-decoration: none;'>";
        internal static readonly string SpanLargeFff = "<span style='font: large; color: #fff; text-decoration: none;'>";
        internal static readonly string SpanLargeEeeOutline = "<span style='font: large; color: #eee; text-decoration: outline;'>";
        internal static readonly string SpanLargeGold = "<span style='font: large; color: #bf780d; text-decoration: none;'>";
        internal static readonly string SpanLargeRed = "<span style='font: large; color: #800; text-decoration: none;'>";

        /// <summary>
        /// The small-font constants set only font and color, with no text-decoration key.
        /// </summary>
        internal static readonly string SpanSmall000 = "<span style='font: small; color: #000;'>";
        internal static readonly string SpanSmall111 = "<span style='font: small; color: #111;'>";
        internal static readonly string SpanSmall222 = "<span style='font: small; color: #222;'>";
        internal static readonly string SpanSmall333 = "<span style='font: small; color: #333;'>";
        internal static readonly string SpanSmall444 = "<span style='font: small; color: #444;'>";
        internal static readonly string SpanSmall4a4 = "<span style='font: small; color: #4a4;'>";
        internal static readonly string SpanSmall666 = "<span style='font: small; color: #666;'>";
        internal static readonly string SpanSmallDdd = "<span style='font: small; color: #ddd;'>";
        internal static readonly string SpanSmallFff = "<span style='font: small; color: #fff;'>";

        /// <summary>
        /// Closes exactly one span, so nested openers each need their own close.
        /// </summary>
        internal static readonly string SpanClose = "</span>";

        /// <summary>
        /// "font: default; color: #000"
        /// </summary>
        internal static readonly string StyleDefault = "font: default; color: #000";

        #region Common DateTime Formats (BELRIRA - Flexible DateTime.ToString(DateTimeXXXX))

        /// <summary>
        /// "MM/dd/yyyy"
        /// </summary>
        internal static readonly string DateTimeMMddyyyy = "MM/dd/yyyy";

        /// <summary>
        /// "MM/dd/yy h:mm tt"
        /// </summary>
        internal static readonly string DateTimeMMDDYYHMMTT = "MM/dd/yy h:mm tt";

        /// <summary>
        /// "MMM d, yyyy"
        /// </summary>
        internal static readonly string DateTimeMMMdyyyy = "MMM d, yyyy";

        /// <summary>
        /// "MMMM d, yyyy"
        /// </summary>
        internal static readonly string DateTimeMMMMdyyyy = "MMMM d, yyyy";

        /// <summary>
        /// "yyyy-MM-dd-HH-mm-ss"
        /// </summary>
        internal static readonly string DateTimeyyyyMMddHHmmss = "yyyy-MM-dd-HH-mm-ss";

        #endregion
    }
}
