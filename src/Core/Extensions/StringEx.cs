/*
 * Extensions on string: Indent prefixes a line for nested log output; StripHTML drops the markup
 * tags of a rendered-text entry and decodes its character entities, leaving plain text.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace BELRIRA.Core.Extensions
{
	internal static class StringEx
	{
		internal static string Indent(this string text) => "    " + text;

		internal static string StripHTML(this string html) => WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", string.Empty));
	}
}
