/*
 * Wraps a CsvReader with a cursor over its data rows and reads cells of the current row by header
 * name. Cells can be returned as strings or converted to numbers, booleans or byte arrays. The
 * constructor loads data row 0, and Advance moves on to later non-blank rows. Every typed getter
 * goes through GetString, so name lookup, offsets and missing-value handling are shared. Blank or
 * missing cells read as 0 or false, while invalid text is either logged and read as 0 or left to
 * throw from the framework's Parse, depending on the getter.
 */
using System;
using BELRIRA.Core.Utilities;

namespace BELRIRA.Core.IO
{
    /// <summary>
    /// CSV reader that parses type names to values
    /// </summary>
    public class CsvReaderEx : IDisposable
    {
        CsvReader _Reader;
        int _Index;
        string[] _Line;

        public static CsvReaderEx Open(string path, int fieldsRow = 0, int firstDataRow = 1, char separator = ',')
        {
            return new CsvReaderEx(CsvReader.Open(path, fieldsRow, firstDataRow, separator));
        }

        public static CsvReaderEx Open(string path, byte[] data, int fieldsRow = 0, int firstDataRow = 1, char separator = ',')
        {
            return new CsvReaderEx(CsvReader.Open(path, data, fieldsRow, firstDataRow, separator));
        }

        public static CsvReaderEx OpenLPK(string path, int fieldsRow = 0, int firstDataRow = 1, char separator = ',')
        {
            // The bytes come from the LPK file system service and go to the byte-array overload,
            // which throws if they are null.
            var fs = CoreBusServices.Get<BELRIRA.Core.FileSystem.LPKFileSystem>(true);
            var bytes = fs.GetFileBytes(path);

            return Open(path, bytes, fieldsRow, firstDataRow, separator);
        }

        /// <summary>
        /// Which line is the reader currently on
        /// </summary>
        public int LineIndex => _Index;

        /// <summary>
        /// Number of lines in the reader
        /// </summary>
        public int LineCount => _Reader.Count;

        /// <summary>
        /// The names of the fields in the reader
        /// </summary>
        public string[] Fields => _Reader.Fields;

        CsvReaderEx(CsvReader reader)
        {
            _Reader = reader;
            // Row 0 is loaded here and _Index already points at it, so callers read the first row
            // before their first call to Advance.
            _Line = reader.GetLine(0);
        }

        public void Dispose()
        {
            // We're not responsible for disposing the reader, because its contents aren't changed
            // and we could want to preserve them.
            _Reader = null;
            _Line = null;
        }

        /// <summary>
        /// Advances to the next line of the CsvReader, skipping empty lines
        /// </summary>
        /// <returns></returns>
        public bool Advance()
        {
            for (; ; )
            {
                // At the last data row nothing moves, so _Index and _Line still hold the final row
                // when false is returned.
                if (_Index + 1 >= _Reader.Count)
                    return false;
                _Index++;

                _Line = _Reader.GetLine(_Index);
                // A row counts only if some cell has non-whitespace text. Rows of empty cells, or
                // with no cells, are skipped and the loop tries the next one.
                for (int i = 0; i < _Line.Length; i++)
                {
                    if (!String.IsNullOrWhiteSpace(_Line[i]))
                        return true;
                }
            }
        }

        /// <summary>
        /// Returns the number of cells in the current line,
        /// regardless of whether they have values or not
        /// </summary>
        /// <returns></returns>
        public int GetNumberOfValuesInCurrentLine()
        {
            if (_Line == null)
                return 0;

            return _Line.Length;
        }

        /// <summary>
        /// Returns the index of a named field or -1 if it can't be found.
        /// Case-sensitive and does not trim.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public int GetIndexOfField(string name)
        {
            // Fields were trimmed when the reader was built, so names must be given trimmed. With
            // duplicate headers the first matching column is used.
            return Array.IndexOf(_Reader.Fields, name);
        }

        /// <summary>
        /// Return a string from the named field
        /// </summary>
        /// <param name="name"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public string GetString(string name, int offset = 0)
        {
            // The offset reaches columns to the right of the named one, so GetString("Price", 2)
            // reads the cell two columns after "Price".
            var index = Array.IndexOf(_Reader.Fields, name);
            // An unknown name, or a negative index after the offset, returns String.Empty. No
            // current row, or a row too short for the index, returns null. Every typed getter
            // treats both results as blank.
            if (index < 0 || index + offset < 0)
            {
                Tracer.Warn("CsvReaderEx: Could not find index of '" + name + "' field.");
                return String.Empty;
            }

            if (_Line == null)
            {
                Tracer.Warn("CsvReaderEx: Tried to read field '" + name + "' from null line in '" + _Reader.Filename + "'.");
                return null;
            }

            index = index + offset;
            if (_Line.Length <= index)
            {
                Tracer.Warn($"CsvReaderEx: Tried to read field '{name}' + offset '{offset}', but this is greater than the number of values in this row.");
                return null;
            }

            // The value was already trimmed and unquoted by CsvReader.GetLine.
            return _Line[index];
        }

        public int GetFourCharsAsInt(string name, int offset = 0)
        {
            // Whatever GetString returned, including an empty string or null, goes straight to
            // TextUtility.FourCharsToInt.
            return TextUtility.FourCharsToInt(GetString(name, offset));
        }

        /// <summary>
        /// Return a float from the named field
        /// </summary>
        /// <param name="name"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public float GetFloat(string name, int offset = 0)
        {
            var s = GetString(name, offset);
            if (String.IsNullOrWhiteSpace(s))
                return 0.0f;

            // No culture is passed, so the current culture's number format applies, and text that
            // doesn't parse throws.
            return float.Parse(s);
        }

        /// <summary>
        /// Return a short from the named field
        /// </summary>
        /// <param name="name"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public short GetShort(string name, int offset = 0)
        {
            var s = GetString(name, offset);

            if (String.IsNullOrWhiteSpace(s))
                return 0;

            // Bad text is logged and read as 0 instead of throwing. Values outside -32768..32767
            // also fail TryParse and read as 0.
            if (Int16.TryParse(s, out short s16))
                return s16;

            Tracer.Warn($"CsvReaderEx: Tried to parse field '{name}' as short, but value '{s}' is not a number.");

            return 0;

        }

        /// <summary>
        /// Return a unsigned short from the named field
        /// </summary>
        /// <param name="name"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public ushort GetUshort(string name, int offset = 0)
        {
            var s = GetString(name, offset);
            if (String.IsNullOrWhiteSpace(s))
                return 0;

            // Parse throws on text that isn't a number or lies outside 0..65535.
            return UInt16.Parse(s);
        }

        /// <summary>
        /// Return an int from the named field
        /// </summary>
        /// <param name="name"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public int GetInt(string name, int offset = 0)
        {
            var s = GetString(name, offset);
            if (String.IsNullOrWhiteSpace(s))
                return 0;

            // As in GetShort, text that doesn't parse or is out of range is logged and returns 0.
            if (Int32.TryParse(s, out Int32 s32))
                return s32;

            Tracer.Warn($"CsvReaderEx: Tried to parse field '{name}' as int, but value '{s}' is not a number.");

            return 0;
        }


        /// <summary>
        /// Return a unsigned integer from the named field
        /// </summary>
        /// <param name="name"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public uint GetUInt(string name, int offset = 0)
        {
            var s = GetString(name, offset);
            if (string.IsNullOrWhiteSpace(s))
                return 0;

            try
            {
                // Any parse failure, including a negative value or overflow, becomes an exception
                // that names the field.
                return UInt32.Parse(s);
            }
            catch
            {
                throw new System.Exception("Failed to parse field " + name);

            }
        }

        /// <summary>
        /// Return a byte from the named field
        /// </summary>
        /// <param name="name"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public byte GetByte(string name, int offset = 0)
        {
            var s = GetString(name, offset);
            if (String.IsNullOrWhiteSpace(s))
                return 0;

            // Parse throws for text outside 0..255.
            return Byte.Parse(s);
        }

        /// <summary>
        /// Return a sbyte from the named field, read as a byte
        /// </summary>
        /// <param name="name"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public sbyte GetSByteFromByte(string name, int offset = 0)
        {
            var s = GetString(name, offset);
            if (String.IsNullOrWhiteSpace(s))
                return 0;

            // Values 128..255 are parsed as a byte and then cast, so in an unchecked context they
            // wrap to negatives: 255 becomes -1 and 200 becomes -56.
            return (sbyte)Byte.Parse(s);
        }

        /// <summary>
        /// Return a sbyte from the named field
        /// </summary>
        /// <param name="name"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public sbyte GetSByteNew(string name, int offset = 0)
        {
            var s = GetString(name, offset);
            if (String.IsNullOrWhiteSpace(s))
                return 0;

            // Accepts -128..127 with an optional sign, and other text throws.
            return sbyte.Parse(s);
        }

        /// <summary>
        /// Return a boolean from the named field
        /// </summary>
        /// <param name="name"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public bool GetBool(string name, int offset = 0)
        {
            var s = GetString(name, offset);
            if (String.IsNullOrWhiteSpace(s))
                return false;

            // Values are already trimmed, so only the case needs normalising. "TRUE" and "1" give
            // true, "0" and "False" give false, and anything else, such as "yes", is logged and
            // gives false.
            if (s == "0" || s.ToLowerInvariant() == "false")
                return false;

            if (s == "1" || s.ToLowerInvariant() == "true")
                return true;

            Tracer.Warn("CsvReaderEx: Could not parse '" + s + "' as boolean.");

            return false;
        }

        public byte[] GetBytes()
        {
            // Every cell of the current row is converted by position, ignoring field names. An
            // empty or non-numeric cell makes Byte.Parse throw.
            byte[] result = new byte[_Line.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = Byte.Parse(_Line[i]);
            return result;
        }

        public ushort[] GetUshorts()
        {
            // As in GetBytes, but each cell must lie in 0..65535.
            ushort[] result = new ushort[_Line.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = UInt16.Parse(_Line[i]);
            return result;
        }
    }
}
