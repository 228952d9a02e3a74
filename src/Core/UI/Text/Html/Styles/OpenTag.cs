/*
 * Captures a parsed tag's name and its end-tag and void-tag flags, and copies the chunk's
 * parameters entry by entry into a new Hashtable, so the OpenTag keeps its own parameter
 * collection apart from the chunk's.
 */
using System.Collections;
using BELRIRA.Core.UI.Text.Html.Elements;
using BELRIRA.Core.UI.Text.Html.Styles;
using BELRIRA.Core.HtmlParsing;

namespace BELRIRA.Core.UI.Text.Html.Styles
{
    public class OpenTag
    {
        internal string TagName;
        internal bool IsEndTag;
        internal bool IsVoidTag;
        internal Hashtable oParams;
        internal OpenTag(HtmlChunk chunk)
        {
            TagName = chunk.TagName;
            IsEndTag = chunk.IsEndTag;
            IsVoidTag = chunk.IsVoidTag;
            oParams = new Hashtable();
            foreach(DictionaryEntry k in chunk.Parameters)
            {
                oParams.Add(k.Key, k.Value);
            }
        }
    }
}
