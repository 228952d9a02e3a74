/*
 * Escapes text so the client's HTML parser shows it as written, and turns the escapes back. The
 * entities are the parser's own (HtmlNamed) but for &nbsp;, which would turn a plain space into a
 * space that is no longer compressed. Unescaping reads left to right in one pass, so "&amp;lt;"
 * becomes "&lt;" and escaping then unescaping gives back the original text.
 */
using System.Text;
using BELRIRA.Core.HtmlParsing;

namespace BELRIRA.Core.Utilities
{
	internal static class EscapeHtml
	{
		internal static string DoEscapeCharacters(string str)
		{
			if (string.IsNullOrEmpty(str))
			{
				return str;
			}

			StringBuilder sb = new StringBuilder(str.Length);
			foreach (char c in str)
			{
				string entity = null;
				foreach (HtmlNamed.NamedCharacter named in HtmlNamed.Characters)
				{
					if (named.Char == c && c != ' ')
					{
						entity = named.Name;
						break;
					}
				}
				if (entity != null)
				{
					sb.Append(entity);
				}
				else
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}

		internal static string DoReplaceEscapedCharacters(string str)
		{
			if (string.IsNullOrEmpty(str))
			{
				return str;
			}

			StringBuilder sb = new StringBuilder(str.Length);
			for (int i = 0; i < str.Length; i++)
			{
				bool replaced = false;
				if (str[i] == '&')
				{
					foreach (HtmlNamed.NamedCharacter named in HtmlNamed.Characters)
					{
						if (string.CompareOrdinal(str, i, named.Name, 0, named.Length) == 0)
						{
							sb.Append(named.Char);
							i += named.Length - 1;
							replaced = true;
							break;
						}
					}
				}
				if (!replaced)
				{
					sb.Append(str[i]);
				}
			}
			return sb.ToString();
		}
	}
}
