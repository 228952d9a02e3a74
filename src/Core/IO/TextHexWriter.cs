/*
 * Writes values into a new file as hex digit text that TextHexReader can load back. Each byte
 * becomes two characters, multi-byte values are written most significant byte first, and every
 * value is followed by WriteSpace's two bytes as a separator. Newline starts a new line and
 * indents it by the current level, which Indent and Outdent adjust and which never drops below
 * zero. Closing or disposing the writer closes the file.
 */
using System;
using System.IO;

namespace BELRIRA.Core.IO
{
    /// <summary>
    /// Writes a text file in a form of hexidecimal a human can modify.
    /// </summary>
    internal sealed class TextHexWriter : IDisposable
    {
        private readonly Stream _File;
        private int _Indent;

        internal int IndentValue
        {
            get
            {
                return _Indent;
            }
            set
            {
                // A negative value is stored as 0, keeping the indent loop in Newline meaningful.
                if (value < 0)
                    value = 0;
                _Indent = value;
            }
        }

        /// <summary>
        /// Sixteen entries indexed by a nibble value from 0 to 15; WriteInternal writes one entry
        /// for each half of a byte.
        /// </summary>
        private static readonly byte[] HexChars = new byte[]
        {
            48, 49, 50, 51,
            52, 53, 54, 55,
            56, 57, 65, 66,
            67, 68, 69, 70
        };

        internal TextHexWriter(string filename)
        {
            var folder = Path.GetDirectoryName(filename);

            // Creates a missing folder first; a bare file name has no folder part and skips this.
            // FileMode.Create then replaces any existing file.
            if (!string.IsNullOrWhiteSpace(folder) && !Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            _File = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None);
        }

        internal void Close()
        {
            _File.Close();
        }

        internal void Newline()
        {
            _File.WriteByte((byte)13);
            _File.WriteByte((byte)10);

            // Each indent level adds WriteSpace's two bytes after the line break.
            for (var i = 0; i < _Indent; i++)
            {
                WriteSpace();
            }
        }

        internal void Indent()
        {
            _Indent++;
        }

        internal void Outdent()
        {
            if (_Indent > 0)
                _Indent--;
        }

        internal void WriteSpace()
        {
            _File.WriteByte(32);
            _File.WriteByte(32);
        }

        internal void Write(int value)
        {
            // Most significant byte first: 258 is written as "00000102" plus the separator, and
            // the reader reverses the digit pairs when it loads the value back.
            WriteInternal((byte)((value & 0xFF000000) >> 24));
            WriteInternal((byte)((value & 0xFF0000) >> 16));
            WriteInternal((byte)((value & 0xFF00) >> 8));
            WriteInternal((byte)(value & 0xFF));
            WriteSpace();
        }

        internal void Write(uint value)
        {
            WriteInternal((byte)((value & 0xFF000000) >> 24));
            WriteInternal((byte)((value & 0xFF0000) >> 16));
            WriteInternal((byte)((value & 0xFF00) >> 8));
            WriteInternal((byte)(value & 0xFF));
            WriteSpace();
        }

        internal void Write(short value)
        {
            WriteInternal((byte)(((value & 0xFF00) >> 8)));
            WriteInternal((byte)(value & 0xFF));
            WriteSpace();
        }

        internal void Write(ushort value)
        {
            WriteInternal((byte)(((value & 0xFF00) >> 8)));
            WriteInternal((byte)(value & 0xFF));
            WriteSpace();
        }

        internal void Write(char value)
        {
            // Only the low eight bits of the char are written, as one two-digit item.
            WriteInternal((byte)value);
            WriteSpace();
        }

        internal void Write(sbyte value)
        {
            WriteInternal((byte)value);
            WriteSpace();
        }

        internal void Write(byte value)
        {
            WriteInternal(value);
            WriteSpace();
        }

        /// <summary>
        /// Writes a byte into the file as two hexidecimal characters.
        /// </summary>
        private void WriteInternal(byte value)
        {
            // High nibble first, then low nibble, so every byte takes exactly two characters.
            _File.WriteByte(HexChars[(value & 0xF0) >> 4]);
            _File.WriteByte(HexChars[value & 0xF]);
        }

        #region Disposal
        public void Dispose()
        {
            Close();
        }
        #endregion
    }
}
