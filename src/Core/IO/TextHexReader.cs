/*
 * Turns a hand-editable hex text file into a binary reader. Each line is scanned left to right,
 * and every quoted string or run of hex digits on it is appended to one shared byte list, which is
 * finally wrapped in a memory stream. Spaces and tabs separate items, and a // ends the rest of
 * the line. Hex runs of two, four or eight digits become one, two or four bytes in reversed pair
 * order, and anything else on a line raises an exception naming the line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BELRIRA.Core.FileSystem;

namespace BELRIRA.Core.IO
{
    internal static class TextHexReader
    {
        /// <summary>
        /// Digit order matters: HexToByte uses each character's index in this string as its nibble
        /// value.
        /// </summary>
        private const string Hexidecimal = "0123456789ABCDEF";

        internal static IReader GetTextHexAsReader(string filename)
        {
            var bytes = new List<byte>();
            var stringLines = CoreBusServices.Get<LPKFileSystem>(true).GetFileStringLines(filename, true);

            for (var lineIndex = 0; lineIndex < stringLines.Length; lineIndex++)
            {
                ProcessLine(stringLines, lineIndex, bytes);
            }

            return new BinaryFileReader(new MemoryStream(bytes.ToArray()));
        }

        /// <summary>
        /// Read items from a single line of text and store them as bytes.
        /// </summary>
        private static void ProcessLine(string[] input, int index, List<byte> data)
        {
            var line = input[index];

            while (line.Length > 0)
            {
                // Trimming at the start of each pass drops the separator left after the previous
                // item, so "01 02" is read as two separate items.
                line = line.TrimStart(' ', '\t');

                // Blank space or a comment.
                if (line.Length == 0 || line.StartsWith("//", StringComparison.Ordinal))
                    return;

                // A string.
                if (line[0] == '"' && line.IndexOf('"', 1) != -1)
                {
                    // A quote only starts a string when a closing quote follows it; an unclosed
                    // quote falls through to the hex check, fails it and throws.
                    AddStringToData(ref line, data);
                    continue;
                }

                // A hex value.
                if (GetNextHex(ref line, out var hex))
                {
                    AddHexToData(data, hex);
                    continue;
                }

                // Reached when the remaining text starts with neither a quote nor a hex digit,
                // e.g. "G1"; the message shows the whole line and the unread rest.
                throw new Exception("Could not interpret line " + input[index] + " at '" + line + "'.");
            }
        }

        /// <summary>
        /// Gets the next captial hex in the string. Returns false if none.
        /// </summary>
        private static bool GetNextHex(ref string line, out string hex)
        {
            var builder = new StringBuilder();

            for (var index = 0; index < line.Length; index++)
            {
                var i = line[index].ToString().ToUpperInvariant();

                // Digits may be in either case and are stored upper-case; the run ends at the
                // first non-hex character, so "0102" written without a space is one four-digit
                // item.
                if (!Hexidecimal.Contains(i))
                    break;

                builder.Append(i);
            }

            hex = builder.ToString();
            // Removes exactly the consumed digits; when none matched, the line stays unchanged and
            // the caller throws.
            line = line.Remove(0, hex.Length);
            return hex.Length > 0;
        }

        /// <summary>
        /// Adds the data from the hexidecimal string.
        /// </summary>
        private static void AddHexToData(List<byte> data, string hex)
        {
            // Bytes are added from the last digit pair to the first, so "12345678" yields 78 56 34
            // 12 and "1234" yields 34 12; a length such as 1, 3 or 6 throws.
            switch (hex.Length)
            {
                case 2:
                    data.Add(HexToByte(hex[0], hex[1]));
                    break;

                case 4:
                    data.Add(HexToByte(hex[2], hex[3]));
                    data.Add(HexToByte(hex[0], hex[1]));
                    break;

                case 8:
                    data.Add(HexToByte(hex[6], hex[7]));
                    data.Add(HexToByte(hex[4], hex[5]));
                    data.Add(HexToByte(hex[2], hex[3]));
                    data.Add(HexToByte(hex[0], hex[1]));
                    break;

                default:
                    throw new Exception("Could not interpret hexidecimal " + hex + ": bad length.");
            }
        }

        /// <summary>
        /// Computes the two-character hex code for the nibbles provided.
        /// </summary>
        private static byte HexToByte(char hi, char low)
        {
            // Example: hi 'A' and low '3' give 10 * 16 + 3 = 163; both characters must already be
            // upper-case, which GetNextHex ensures.
            return (byte)(Hexidecimal.IndexOf(low) + Hexidecimal.IndexOf(hi) * 16);
        }

        /// <summary>
        /// Injects the characters in a string, removes them from the line and adds them to the data.
        /// </summary>
        private static void AddStringToData(ref string line, List<byte> data)
        {
            var firstQuote = line.IndexOf('\"', 0);
            var secondQuote = line.IndexOf('\"', 1);

            if (firstQuote != 0 || secondQuote == -1)
                throw new Exception("Could not interpret " + line + ": not a string.");

            // Every character between the quotes is kept as its low eight bits, with no escape
            // handling, so a string can't contain a quote.
            for (var charIndex = 1; charIndex < secondQuote; charIndex++)
            {
                var letter = line[charIndex];
                data.Add((byte)letter);
            }

            // Drops the string and both of its quotes so scanning resumes right after it.
            line = line.Remove(0, secondQuote + 1);
        }
    }
}
