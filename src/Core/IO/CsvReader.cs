/*
 * Turns CSV text into rows of trimmed field strings. Open decodes the data, and
 * ReadAndCombineLines drops blank lines and joins rows that end in a continuation marker. The
 * constructor keeps the combined lines and reads the header row into Fields. GetLine then splits
 * one data row on each call, handling quotes, escaped quotes and "\n" escapes. Row numbers for
 * both the header and data rows count combined non-blank lines, not raw lines of the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.Utilities;

namespace BELRIRA.Core.IO
{
    /// <summary>
    /// Contains the data from a CSV file for manipulation
    /// </summary>
    public class CsvReader
    {
        internal readonly string Filename;

        internal readonly string[] Fields;

        static readonly char[] LINE_SPLITTING_CHARS = new char[] { '\r', '\n' };
        static readonly string LINE_CONTINUING_VALUE = "_";

        readonly string[] _Lines;
        readonly int _FirstDataRow;
        readonly char _Separator;

        private const char QUOTE = '"';

        internal static CsvReader Open(string filename, byte[] data, int fieldsRow, int firstDataRow, char separator)
        {
            if (data == null)
                throw new Exception($"File '{filename}' is empty.");

            // Byte data is decoded as UTF-8, while the path overload leaves encoding detection to
            // File.ReadAllText.
            var lines = ReadAndCombineLines(Encoding.UTF8.GetString(data), separator);
            return new CsvReader(filename, lines, fieldsRow, firstDataRow, separator);
        }

        internal static CsvReader Open(string path, int fieldsRow, int firstDataRow, char separator)
        {
            var lines = ReadAndCombineLines(File.ReadAllText(path), separator);
            return new CsvReader(Path.GetFileName(path), lines, fieldsRow, firstDataRow, separator);
        }

        /// <summary>
        /// Reads all lines from the file and combines lines containing trailing separators.
        /// This allows values to continue on to the next line if necessary.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        private static string[] ReadAndCombineLines(string input, char separator)
        {
            var lines = new List<string>();

            var currentLine = new StringBuilder();

            int start = 0;
            while (start < input.Length)
            {
                // Splitting on either CR or LF means a CRLF pair leaves an empty piece between
                // them, which the blank check below drops.
                int end = input.IndexOfAny(LINE_SPLITTING_CHARS, start);
                if (end == -1)
                    end = input.Length;

                var subLine = input.Substring(start, end - start).Trim();
                if (String.IsNullOrEmpty(subLine))
                {
                    start = end + 1;
                    continue;
                }

                var lastSeparator = subLine.LastIndexOf(separator);
                // A line whose text after its last separator is "_" continues on the next line.
                // "a,b,_" followed by "c" becomes "a,b,c": the separator is kept and the marker
                // dropped, and several marked lines chain in turn.
                if (lastSeparator != -1 && subLine.Substring(lastSeparator + 1).Trim() == LINE_CONTINUING_VALUE)
                {
                    currentLine.Append(subLine.Substring(0, lastSeparator + 1));
                    start = end + 1;
                    continue;
                }

                // A line without the marker ends any pending continuation and is appended to it.
                if (currentLine.Length > 0)
                {
                    currentLine.Append(subLine);
                    lines.Add(currentLine.ToString());
                    currentLine.Clear();
                }
                else
                {
                    lines.Add(subLine);
                }

                start = end + 1;
            }
            if (currentLine.Length > 0)
                lines.Add(currentLine.ToString());
            return lines.ToArray();
        }

        /// <summary>
        /// Count is the number of data rows, and indexes given to GetLine are relative to the first
        /// data row.
        /// </summary>
        internal int Count => _Lines.Length - _FirstDataRow;

        private CsvReader(string filename, string[] lines, int fieldsRow, int firstDataRow, char seperator)
        {
            Filename = filename;

            _Lines = lines;
            _Separator = seperator;

            // This runs before _FirstDataRow is assigned, so that field is still 0 and
            // GetLine(fieldsRow) reads absolute line fieldsRow. Moving it after the assignment
            // would shift the header by firstDataRow.
            Fields = GetLine(fieldsRow);
            for (int i = 0; i < Fields.Length; i++)
                Fields[i] = Fields[i].Trim();

            _FirstDataRow = firstDataRow;
        }

        internal string[] GetLine(int index)
        {
            // Out-of-range indexes return null rather than throwing.
            if (index < 0 || index >= Count)
                return null;

            var line = _Lines[index + _FirstDataRow];

            var fieldValues = new List<string>();

            var captureText = new StringBuilder();
            bool inQuote = false;
            for (int i = 0; i < line.Length; i++)
            {
                // Quote marks toggle quoted mode but are kept in the text, and the clean-up loop
                // below strips them later.
                if (line[i] == QUOTE)
                {
                    if (inQuote)
                        inQuote = false;
                    else
                        inQuote = true;

                    captureText.Append(QUOTE);
                }
                else if (line.Length > i + 1 && line[i] == '\\' && line[i + 1] == '"')
                {
                    // Allow us to 'escape' quote marks to be used in captions as CSV sucks
                    captureText.Append('"');
                    // Skips the quote after the backslash. The escaped quote is added as text
                    // without toggling quoted mode, so "say \"hi\"" ends up as say "hi".
                    i++;
                }
                else if (line.Length > i + 1 && line[i] == '\\' && line[i + 1] == 'n')
                {
                    // A backslash followed by n becomes a real newline character.
                    captureText.Append('\n');
                    i++;
                }
                else if (line[i] == _Separator)
                {
                    // Inside quotes the separator is ordinary text.
                    if (inQuote)
                        captureText.Append(_Separator);
                    else
                    {
                        fieldValues.Add(captureText.ToString());
                        captureText.Clear();

                        // A separator in the last position adds an empty final field, so "1,2,"
                        // gives "1", "2" and "".
                        if (i == line.Length - 1)
                            fieldValues.Add(String.Empty);
                    }
                }
                else
                    captureText.Append(line[i]);
            }

            // An empty trailing buffer is not added, which is why the trailing-separator case adds
            // its empty field itself.
            if (captureText.Length > 0)
                fieldValues.Add(captureText.ToString());

            for (int i = 0; i < fieldValues.Count; i++)
            {
                fieldValues[i] = fieldValues[i].Trim();
                if (fieldValues[i].Length == 0)
                    continue;

                if (String.IsNullOrEmpty(fieldValues[i]))
                    continue;

                // After trimming, a value that starts and ends with a quote loses both, so "a,b"
                // in quotes becomes a,b. A value that is just two quotes, or a lone quote, becomes
                // empty.
                if (fieldValues[i][0] == QUOTE && fieldValues[i][fieldValues[i].Length - 1] == QUOTE)
                {
                    // If it's just two quote marks then its an empty string
                    if (fieldValues[i].Length <= 2)
                        fieldValues[i] = String.Empty;
                    else
                        fieldValues[i] = fieldValues[i].Substring(1, fieldValues[i].Length - 2);
                }
            }

            return fieldValues.ToArray();
        }
    }
}
