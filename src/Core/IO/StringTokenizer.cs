/*
 * Scans a string with a cursor for single characters, literal strings and unsigned decimal
 * numbers. MatchNumberPair combines these to read an "x,y" pair as one row-major index. NextCh
 * returns '\0' at the end, so every matcher stops there without its own check.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;

namespace BELRIRA.Core.IO
{
    /// <summary>
    /// A tokeniser and atomic parser. Only works with text in the pure subset of UTF-8 known as ASCII.
    /// </summary>
    internal class StringTokenizer
    {
        /// <summary>
        /// The data that we are tokenising over. No copy is made
        /// </summary>
        private string _Value;

        /// <summary>
        /// The current position of the scanner
        /// </summary>
        private int _Position;

        /// <summary>
        /// Is the tokeniser at the end of the data
        /// </summary>
        public bool IsAtEnd
        {
            get
            {
                // The cursor moves only one character at a time, and only after NextCh matched a
                // real character, so it can't pass the length and an equality test is enough.
                return _Position == _Value.Length;
            }
        }

        /// <summary>
        /// Gets the next character (peek)
        /// </summary>
        public char NextCh
        {
            get
            {
                if (!IsAtEnd)
                    return _Value[_Position];

                return '\0';
            }
        }

        /// <summary>
        /// Inititalise the scanner from a piece of text
        /// </summary>
        /// <param name="value"></param>
        public StringTokenizer(string value)
        {
            _Value = value;
            _Position = 0;
        }

        /// <summary>
        /// Match an ODF-style 1,2 index. This is specific to schedules in ODFs.
        /// </summary>
        /// <param name="rowLength"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        internal bool MatchNumberPair(int rowLength, out int index)
        {
            var matchStart = _Position;

            if (MatchNumber(out int number1) &&
                MatchChar(',') &&
                MatchNumber(out int number2))
            {
                // The index is row-major with the first number as the column: with rowLength 8,
                // "3,2" gives 2 * 8 + 3 = 19.
                index = number2 * rowLength + number1;
                return true;
            }

            // A failed match must reset the _Position pointer, or the tokeniser will be permanently
            // in a bad state.
            _Position = matchStart;

            index = 0;
            return false;
        }

        /// <summary>
        /// Consume a single character
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal bool MatchChar(char value)
        {
            if (NextCh == value)
            {
                _Position++;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Consume a string of characters
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal bool MatchString(string value)
        {
            // Characters matched before a mismatch stay consumed.
            for (int i = 0; i < value.Length; i++)
                if (!MatchChar(value[i])) return false;

            return true;
        }

        /// <summary>
        /// Convert consequtive digits, 0-9, into an integer.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal bool MatchNumber(out int value)
        {
            value = 0;
            bool matchedOne = false;
            // No sign is accepted, and digits build up left to right, so "307" gives 3, then 30,
            // then 307. With no digit, the value is 0 and false is returned without moving.
            while (NextCh >= '0' && NextCh <= '9')
            {
                matchedOne = true;
                // NextCh - '0' gives the digit's value because '0'..'9' have consecutive codes.
                value = value * 10 + NextCh - '0';
                _Position++;
            }
            return matchedOne;
        }
    }

}
