/*
 * Kinds of pieces parsed HTML text is split into: plain text, an opening tag or a closing tag.
 */
namespace BELRIRA.Core.HtmlParsing
{
	internal enum HtmlChunkType
	{
		Text,
		OpenTag,
		CloseTag
	}
}
