/*
 * Represents one parsed piece of HTML, either a text run or a tag, as a reusable object. Its
 * source is kept as a string plus an offset and length, and the text is only cut out when it is
 * asked for. Attributes live in a dictionary keyed by name. Children walks the following pieces
 * lazily through the owning parser, between a ChunkPush and a ChunkPop call, until it reaches the
 * end tag with the same tag name.
 */
using System.Collections;
using System.Collections.Generic;

namespace BELRIRA.Core.HtmlParsing
{
    internal class HtmlChunk
    {
        private readonly HtmlParser _Parser;

        internal HtmlChunkType ChunkType;
        internal string TagName;
        internal bool IsVoidTag;
        internal bool IsEndTag;

        private static readonly string EmptyString = string.Empty;

        private string _Html;
        private string _HtmlSubstring;
        private int _HtmlOffset;
        private int _HtmlLength;

        internal string Text
        {
            get
            {
                if (_Html == null)
                    return EmptyString;

                // When the slice covers the whole string, that string is returned as is; otherwise
                // the substring is built once and cached.
                if (_HtmlLength == _Html.Length && _HtmlOffset == 0)
                    return _Html;

                if (_HtmlSubstring == null)
                    _HtmlSubstring = _Html.Substring(_HtmlOffset, _HtmlLength);

                return _HtmlSubstring;
            }
        }

        private readonly Dictionary<string, string> _Parameters = new Dictionary<string, string>();

        #region Constructor and Setup
        internal HtmlChunk(HtmlParser parser)
        {
            _Parser = parser;
        }

        internal IEnumerable<HtmlChunk> Children
        {
            get
            {
                // End and void tags have no children; callers get a single null element rather
                // than an empty sequence.
                if (IsEndTag || IsVoidTag)
                {
                    yield return null;
                    yield break;
                }

                _Parser.ChunkPush();
                try
                {
                    HtmlChunk child;
                    while ((child = _Parser.ParseNext(false)) != null)
                    {
                        // The matching end tag is consumed but not yielded; a null from ParseNext also
                        // ends the walk.
                        if (child.TagName == TagName && child.IsEndTag)
                            break;

                        yield return child;
                    }
                }
                finally
                {
                    _Parser.ChunkPop();
                }
            }
        }

        /// <summary>
        /// Returns the same object so a reused chunk can be cleared and filled in one expression.
        /// This is also the only place the cached substring is cleared, so a reused chunk should go
        /// through Reset before SetHtml.
        /// </summary>
        internal HtmlChunk Reset()
        {
            ChunkType = HtmlChunkType.Text;
            TagName = null;
            IsVoidTag = false;
            IsEndTag = false;
            _HtmlSubstring = null;
            _Html = EmptyString;
            _HtmlOffset = 0;
            _HtmlLength = 0;
            _Parameters.Clear();
            return this;
        }

        internal void SetHtml(string html)
        {
            _Html = html;
            _HtmlOffset = 0;
            _HtmlLength = _Html.Length;
        }

        internal void SetHtml(string html, int offset, int length)
        {
            _Html = html;
            _HtmlOffset = offset;
            _HtmlLength = length;
        }
        #endregion

        #region Parameters
        internal IEnumerable<DictionaryEntry> Parameters
        {
            get
            {
                foreach (var attributeName in _Parameters.Keys)
                {
                    var attributeValue = _Parameters[attributeName];
                    yield return new DictionaryEntry(attributeName, attributeValue);
                }
            }
        }

        internal int GetParameterInt(string key)
        {
            // Throws when the attribute is missing, since int.Parse rejects null, or when its
            // value isn't an integer.
            return int.Parse(GetParameter(key));
        }
        internal string GetParameter(string key)
        {
            if (_Parameters.TryGetValue(key, out var val))
                return val;

            return null;
        }

        internal void AddParameter(string attributeName, string attributeValue = null)
        {
            // Assigning by index means a repeated attribute name keeps its last value; an
            // attribute without a value is stored as null.
            _Parameters[attributeName] = attributeValue;
        }
        #endregion
    }
}
