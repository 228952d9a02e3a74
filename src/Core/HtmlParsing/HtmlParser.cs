/*
 * Splits an HTML string into a sequence of chunks (text, open tags and close tags), returning one
 * per call to ParseNext while a cursor `_Index` walks `_Html`. ParseNext tries, in order,
 * whitespace before a tag, a comment, a tag, then plain text. Each reader advances the cursor
 * through Peek and Match and moves it back when its construct does not fit. A `<` that starts
 * something tag-like but malformed is rewritten in `_Html` to `&lt;` before the cursor is reset,
 * so the following text read sees the escaped form. Init, or the string constructor, must supply
 * the input first, and each result is built from `_Chunk.Reset()`, so ChunkPush and ChunkPop
 * decide which HtmlChunk later results go into.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BELRIRA.Core.HtmlParsing
{
    /// <summary>
    /// Holds mutable parse state: the input string, which tag recovery may rewrite, the cursor, the
    /// current chunk and a stack of saved chunks. Every call depends on what earlier calls left
    /// behind.
    /// </summary>
    internal class HtmlParser
    {
        // ===========================================================================
        #region Parsing Options

        private const bool OptionAllowAttributesWithNoSeparation = false;
        private const bool OptionReturnXmlTag                    = false;

        // ===========================================================================

        #endregion

        // ===========================================================================
        #region Fields

        private static readonly char[] Whitespace = { '\t', '\f', '\r', '\n', ' ' };
        /// <summary>
        /// Stop set for unquoted attribute values: whitespace plus quotes, `=`, angle brackets and
        /// backtick. ReadUntil consumes the stop character, so its caller steps back one.
        /// </summary>
        private static readonly char[] UnquotedAttributeValueEndAt =
                                           Whitespace.Concat( new[] { '\"', '\'', '=', '<', '>', '`' }).ToArray();

        /// <summary>
        /// Replacement text for a run of whitespace before a tag when the caller asks for
        /// whitespace chunks.
        /// </summary>
        private const string WhitespaceCompressed = " ";
        /// <summary>
        /// Peek returns this past the end of input, so a literal `'\0'` in the HTML also looks like
        /// end of input to the checks that compare against it.
        /// </summary>
        private const char   CharEndOfStream      = '\0';

        // ===========================================================================

        #endregion

        // ---------------------------------------------------------------------------

        // ===========================================================================
        #region Fields

        private string       _Html;
        /// <summary>
        /// Chunks saved by ChunkPush and restored by ChunkPop, last in first out.
        /// </summary>
        private readonly Stack<HtmlChunk> _ChunkStack   = new Stack<HtmlChunk>();
        /// <summary>
        /// Shared buffer for ParseNamedCharacters; it is cleared when the first entity in a text
        /// run is found, not on entry.
        /// </summary>
        private readonly StringBuilder    _StringBuilder = new StringBuilder();
        /// <summary>
        /// Cursor into `_Html`; every reader moves it and failed readers put it back where they
        /// started.
        /// </summary>
        private          int              _Index;
        /// <summary>
        /// Chunk that every reader resets and fills for its result.
        /// </summary>
        private          HtmlChunk        _Chunk;

        // ===========================================================================

        #endregion

        // ===========================================================================
        #region Properties

        private int Length => _Html?.Length ?? 0;

        // ===========================================================================

        #endregion

        // ===========================================================================
        #region Function: HtmlParser

        internal HtmlParser()
        {
            // `_Html` stays null until Init, so ParseNext returns null straight away on a parser
            // built this way.
            _Chunk = new HtmlChunk( this );
        }

        internal HtmlParser(string html) : this()
        {
            Init( html );
        }        

        // ===========================================================================

        #endregion

        // ---------------------------------------------------------------------------

        // ===========================================================================
        #region Function: ChunkPush

        internal void ChunkPush()
        {
            // Saves the current chunk so the caller can keep a returned result while parsing
            // continues into a new chunk.
            _ChunkStack.Push( _Chunk );
            _Chunk = new HtmlChunk( this );
        }

        // ===========================================================================

        #endregion

        // ===========================================================================
        #region Function: ChunkPop

        internal void ChunkPop()
        {
            // Pop without a matching push throws instead of leaving `_Chunk` unchanged.
            if ( _ChunkStack.Count == 0 )
            {
                throw new System.Exception( "HtmlParser.ChunkPop: ChunkStack count is 0." );
            }

            _Chunk = _ChunkStack.Pop();
        }

        // ===========================================================================

        #endregion

        // ---------------------------------------------------------------------------

        // ===========================================================================
        #region Function: Init

        internal void Init(string html)
        {
            // Resets the cursor only; the chunk stack and current chunk carry over to the new
            // input.
            _Html  = html;
            _Index = 0;
        }

        // ===========================================================================

        #endregion

        // ===========================================================================
        #region Function: ParseNext

        internal HtmlChunk ParseNext(bool optionReturnWhitespaceBeforeTag = false)
        {
            // Null is the end signal: no input, or the cursor has reached the end.
            if ( _Html == null || _Index >= Length )
            {
                return null;
            }

            // Only a skipped comment or a dropped xml tag loops again; every other path returns or
            // runs out of input.
            while ( _Index < Length )
            {
                // Whitespace is handled first. With the option off, a run before `<` or before the
                // end is consumed here and dropped.
                if ( TryReadWhitespaceChunkBeforeTag( optionReturnWhitespaceBeforeTag, out var whitespaceChunk ) )
                {
                    return whitespaceChunk;
                }

                // Complete comments are skipped and never returned as chunks.
                if (TryConsumeComment())
                {
                    continue;
                }

                if (TryReadTagChunk(out var tagChunk))
                {
                    // Drops `<?xml ... ?>` declarations, which become void through the `?>`
                    // ending, and also `<xml/>`; the name comparison is case-sensitive.
                    if ( tagChunk.TagName == "xml" && tagChunk.IsVoidTag )
                    {
                        continue;
                    }

                    return tagChunk;
                }

                // Needed because trailing whitespace may already have moved the cursor to the end.
                // For example, "a<b>  " with the option off ends with no chunk for the spaces.
                if (_Index < Length)
                {
                    return ReadTextChunk();
                }
            }

            // Reached when a comment or trailing whitespace consumes the rest of the input.
            return null;
        }

        // ===========================================================================

        #endregion

        #region Function: TryReadTagChunk

        private bool TryReadTagChunk(out HtmlChunk chunk)
        {
            // Reset happens before any check, so the current chunk is cleared even when no tag is
            // found.
            chunk = _Chunk.Reset();

            var startIndex = _Index;
            var optionQuestionTag = false;

            // Not a `<`: no tag, cursor unchanged.
            if ( !Match('<') )
            {
                return false;
            }

            // A `<` at the end, followed by another `<`, or followed by whitespace is escaped. For
            // example, "<<b>" becomes "&lt;<b>", giving a text chunk "&lt;" and then an open tag
            // b.
            if ( _Index == Length || Match('<') || Whitespace.Contains( Peek() ) )
            {
                ReplaceAt(startIndex, "&lt;");
                _Index = startIndex;
                return false;
            }

            // "<>" is escaped the same way.
            if( Match('>') )
            {
                ReplaceAt(startIndex, "&lt;");
                _Index = startIndex;
                return false;
            }

            // `<?` marks a tag that may end with `?>`.
            if( Match('?') )
            {
                optionQuestionTag = true;
            }

            // A `/` after `<` (or after `<?`) makes this a close tag.
            var optionQuestionClose = Match('/');

            var optionVoidTag = false;

            // Tag names must be ASCII letters and digits. "<!DOCTYPE html>" fails here with the
            // cursor restored and nothing escaped, so it comes back as text. A name like "my-tag"
            // reads as "my" and later fails inside the loop.
            if ( !ReadAlphaNumeric(out string tagName) )
            {
                _Index = startIndex;
                return false;
            }

            ConsumeWhitespace();

            // Close tags take no attributes: after the name and optional whitespace only `>` may
            // follow.
            if( optionQuestionClose == false)
            {
                // Becomes false when an attribute is not followed by whitespace; the next pass
                // then escapes the tag unless it closed first.
                var nextValidParameter = true;
                var tagClosed = false;
                bool valid;

                do
                {
                    // Input ended inside the tag, so the opening `<` is escaped.
                    if ( _Index == Length )
                    {
                        ReplaceAt(startIndex, "&lt;");
                        _Index = startIndex;
                        return false;
                    }

                    // A new `<` inside the tag means this one never closed.
                    if( Match('<') )
                    {
                        ReplaceAt(startIndex, "&lt;");
                        _Index = startIndex;
                        return false;
                    }

                    // Two attributes with no whitespace between them, as in `<a x="1"y="2">`, make
                    // the tag text.
                    if( !nextValidParameter)
                    {
                        ReplaceAt(startIndex, "&lt;");
                        _Index = startIndex;
                        return false;
                    }

                    valid = false;

                    // Attribute names follow the same alphanumeric rule. In "data-x" the name
                    // "data" is read, `-` then leaves nextValidParameter false, and the whole tag
                    // is escaped.
                    if( ReadAlphaNumeric(out string parameterName) )
                    {
                        valid = true;

                        ConsumeWhitespace();

                        if( Match('=') )
                        {
                            ConsumeWhitespace();

                            // The value runs to the matching quote, which ReadUntil consumes. An
                            // empty pair `""` yields "".
                            if( Match('\"') )
                            {
                                // Double quoted attribute

                                string nameValue = ReadUntil('\"');
                                chunk.AddParameter( parameterName, nameValue );
                            }
                            else if( Match('\'') )
                            {
                                // Single quoted attribute

                                string nameValue = ReadUntil('\'');
                                chunk.AddParameter( parameterName, nameValue );
                            }
                            else
                            {
                                // Unquoted attribute

                                string nameValue = ReadUntil(UnquotedAttributeValueEndAt);
                                chunk.AddParameter( parameterName, nameValue );
                                _Index--;
                            }
                        }
                        else
                        {
                            // A bare attribute such as `disabled` is stored with a null value.
                            chunk.AddParameter( parameterName, null );
                        }

                        nextValidParameter = ConsumeWhitespace();
                    }

                    // `?>` closes only tags that began with `<?`, and marks them void.
                    if( optionQuestionTag && Match("?>") )
                    {
                        optionVoidTag = true;
                        tagClosed = true;
                        break;
                    }

                    // Only an explicit `/>` makes a tag void; `<br>` comes back as an ordinary
                    // open tag.
                    if( Match("/>") )
                    {
                        optionVoidTag = true;
                        tagClosed = true;
                        break;
                    }

                    if( Match('>') )
                    {
                        tagClosed = true;
                        break;
                    }
                } while( valid);

                // Unclosed tags fall back to text with the `<` escaped.
                if( !tagClosed )
                {
                    ReplaceAt(startIndex, "&lt;");
                    _Index = startIndex;
                    return false;
                }
            }
            else if( Match('>') == false )
            {
                _Index = startIndex;
                return false;
            }

            // The chunk fields are set only after the whole tag has been accepted.
            chunk.ChunkType = optionQuestionClose ? HtmlChunkType.CloseTag : HtmlChunkType.OpenTag;
            chunk.IsEndTag  = optionQuestionClose;
            chunk.IsVoidTag = optionVoidTag;
            chunk.TagName   = tagName;

            return true;
        }
        // ===========================================================================

        #endregion

        // ---------------------------------------------------------------------------

        // ===========================================================================
        #region Function: ReplaceAt

        private void ReplaceAt(int index, string value)
        {
            // Builds a new string with the one character at index replaced; the input grows by
            // `value.Length - 1`. It is called only to swap a `<` for "&lt;".
            _Html = _Html.Substring( 0, index ) + value + _Html.Substring( index + 1 );
        }

        // ===========================================================================

        #endregion

        // ---------------------------------------------------------------------------

        // ===========================================================================
        #region Function: ReadUntil

        private string ReadUntil(params char[] breakAt)
        {
            // Advances past the first stop character and returns the text before it. For "abc\""
            // the result is "abc" with the cursor after the quote. It returns null only when
            // nothing was consumed.
            var startIndex = _Index;
            while ( _Index < Length )
            {
                char c = Peek();

                if( breakAt.Contains( c ) )
                {
                    _Index++;
                    break;
                }

                _Index++;
            }

            return _Index == startIndex ? null : _Html.Substring(startIndex, _Index - startIndex - 1);
        }

        // ===========================================================================

        #endregion

        // ---------------------------------------------------------------------------

        // ===========================================================================
        #region Function: ReadTextChunk

        private HtmlChunk ReadTextChunk()
        {
            // The first character is always taken, even a `<`, so a `<` no tag reader accepted
            // becomes text and the loop always advances. Reading stops at the next `<`.
            var startIndex = _Index;

            while( _Index < Length )
            {
                if( Peek() == '<' && _Index > startIndex )
                {
                    break;
                }

                _Index++;
            }

            HtmlChunk chunk = _Chunk.Reset();
            chunk.ChunkType = HtmlChunkType.Text;

            if( _Index == startIndex )
            {
                return chunk;
            }
            
            // If any named character reference is recognized, the chunk gets the decoded copy;
            // otherwise it gets a slice of `_Html` as written.
            if( ParseNamedCharacters( _Html, startIndex, _Index, out string parsedText ) )
            {
                chunk.SetHtml( parsedText );
                return chunk;
            }

            chunk.SetHtml( _Html, startIndex, _Index - startIndex );

            return chunk;
        }
        // ===========================================================================

        #endregion

        // ---------------------------------------------------------------------------

        // ===========================================================================
        #region Function: ParseNamedCharacters

        private bool ParseNamedCharacters(string html, int start, int end, out string parsedText)
        {
            // Stays null unless at least one entity in `[start, end)` converts.
            parsedText = null;

            // Check if we even have a name character
            var found = false;

            for( var i = start; i < end; i++ )
            {
                char c = html[i];

                if( c == '&'  && ParseNamedCharacterSingle(html, i, end, out char convertedChar, out int newEnd) )
                {
                    if( found == false )
                    {
                        _StringBuilder.Clear();
                        // The buffer starts only at the first match: the text before it is copied
                        // in one piece, and every later character is appended as it is scanned.
                        _StringBuilder.Append( html.Substring(start, i - start) );
                    }

                    found = true;
                    _StringBuilder.Append( convertedChar );

                    // newEnd is the last character of the entity, so the loop's `i++` resumes just
                    // past it. For a 4-character entry matched at i, scanning resumes at `i + 4`.
                    i = newEnd;
                    continue;
                }

                if( found )
                {
                    _StringBuilder.Append( c );
                }
            }
            
            if(found == false )
            {
                return false;
            }

            parsedText = _StringBuilder.ToString();
            return true;
        }

        /// <summary>
        /// Scans HtmlNamed.Characters in order, and the first entry whose text matches at position
        /// wins, so table order settles entries that are prefixes of others.
        /// </summary>
        private bool ParseNamedCharacterSingle(string html, int position, int end, out char namedCharacter, out int newPosition)
        {
            namedCharacter = (char)0;
            newPosition    = 0;

            foreach( var pair in HtmlNamed.Characters )
            {
                // Entries that would run past the text run's end are skipped, so a match never
                // crosses into the next tag.
                if( position + pair.Length > end )
                {
                    continue;
                }

                var found = true;

                for( var i = 0;  i < pair.Length; i++)
                {
                    if( html[position + i] != pair[i] )
                    {
                        found = false;
                        break;
                    }
                }

                if( found )
                {
                    namedCharacter = pair.Char;
                    // Index of the last matched character, not one past it.
                    newPosition    = position + pair.Length - 1;
                    return true;
                }
            }

            return false;
        }

        // ===========================================================================

        #endregion

        // ---------------------------------------------------------------------------

        // ===========================================================================
        #region Function: TryReadWhitespaceChunkBeforeTag

        private bool TryReadWhitespaceChunkBeforeTag(bool optionReturnWhitespace, out HtmlChunk chunk)
        {
            chunk = null;

            var start = _Index;
            var hasWhitespace = false;

            // Peek yields `'\0'` at the end, which is not in Whitespace, so the loop stops there.
            while( Whitespace.Contains( Peek() ) )
            {
                _Index++;
                hasWhitespace = true;
            }

            // Whitespace followed by text is not a separate chunk: the cursor is restored so the
            // text reader includes it.
            if( hasWhitespace && Peek() != '<' && Peek() != CharEndOfStream)
             {
                _Index = start;
                return false;
            }

            // At end of input, a run whose last character is `'\n'` is returned exactly as written
            // rather than compressed.
            if( optionReturnWhitespace && Preveious() == '\n' && Peek() == CharEndOfStream )
            {
                chunk = _Chunk.Reset();
                chunk.ChunkType = HtmlChunkType.Text;
                chunk.SetHtml( _Html.Substring( start, _Index - start ) );
                return true;
            }

            // Any other run before a tag becomes a single space, so "  \n  <p>" yields " ".
            if( optionReturnWhitespace && hasWhitespace )
            {
                chunk = _Chunk.Reset();
                chunk.ChunkType = HtmlChunkType.Text;
                chunk.SetHtml( WhitespaceCompressed );
                return true;
            }

            // With the option off, the run consumed before `<` or the end is not restored, which
            // drops it.
            return false;
        }
        // ===========================================================================

        #endregion

        // ---------------------------------------------------------------------------

        // ===========================================================================
        #region Function: ReadAlphaNumeric

        private bool ReadAlphaNumeric(out string value)
        {
            // Stops at the first character that is not an ASCII letter or digit; non-ASCII letters
            // end the name.
            var start = _Index;

            while( _Index < Length )
            {
                var c = Peek();

                if( !IsAlphaOrNumeric( c ) )
                {
                    break;
                }

                _Index++;
            }

            if( _Index == start)
            {
                value = null;
                return false;
            }

            value = _Html.Substring(start, _Index - start);

            return true;
        }
        // ===========================================================================

        #endregion

        // ---------------------------------------------------------------------------

        // ===========================================================================
        #region Function: IsAlpha

        private bool IsAlpha(char c)
        {
            // ASCII letters only.
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }

        // ===========================================================================

        #endregion

        // ===========================================================================
        #region Function: IsNumeric

        private bool IsNumeric(char c)
        {
            return (c >= '0' && c <= '9');
        }

        // ===========================================================================

        #endregion

        // ===========================================================================
        #region Function: IsAlphaOrNumeric

        private bool IsAlphaOrNumeric(char c)
        {
            // Shared rule for tag and attribute names.
            return IsAlpha(c) || IsNumeric(c);
        }
        // ===========================================================================

        #endregion

        // ---------------------------------------------------------------------------

        // ===========================================================================
        #region Function: TryConsumeComment

        private bool TryConsumeComment()
        {
            // Scans one character at a time for "-->", so "<!---->" ends at the first closing
            // sequence.
            int start = _Index;

            if( !Match("<!--") )
            {
                return false;
            }

            while( _Index < Length )
            {
                if( Match("-->") )
                {
                    return true;
                }

                _Index++;
            }

            // An unterminated comment restores the cursor. The tag reader then fails at `!` and
            // the rest comes back as text.
            _Index = start;
            return false;
        }
        // ===========================================================================

        #endregion

        // ---------------------------------------------------------------------------

        // ===========================================================================
        #region Function: ConsumeWhitespace

        private bool ConsumeWhitespace()
        {
            // The returned flag is what enforces whitespace between attributes.
            var found = false;

            while( Whitespace.Contains( Peek() ) )
            {
                found = true;
                _Index++;
            }

            return found;
        }
        // ===========================================================================

        #endregion

        // ---------------------------------------------------------------------------

        // ===========================================================================
        #region Function: Match

        private bool Match(string value)
        {
            // All or nothing: the cursor moves only when the whole string matches within the
            // input.
            if( value == null || _Index + value.Length > Length )
            {
                return false;
            }

            for( var i = 0; i < value.Length; i++ )
            {
                if( _Html[_Index + i] != value[i] )
                {
                    return false;
                }
            }

            _Index += value.Length;
            return true;
        }
        // ---------------------------------------------------------------------------

        private bool Match(char value)
        {
            // Through Peek, this never reads past the end; it moves one character on a match.
            if (Peek() == value)
            {
                _Index++;
                return true;
            }

            return false;
        }
        // ===========================================================================

        #endregion

        // ---------------------------------------------------------------------------

        // ===========================================================================
        #region Function: Peek

        private char Peek()
        {
            if (_Index >= Length)
            {
                return CharEndOfStream;
            }

            return _Html[_Index];
        }

        private char Preveious()
        {
            // The character just before the cursor, or `'\0'` at the start.
            if (_Index == 0)
            {
                return (char)0;
            }

            return _Html[_Index - 1];
        }
        // ===========================================================================

        #endregion

        // ---------------------------------------------------------------------------
    }
}
