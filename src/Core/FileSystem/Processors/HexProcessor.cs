using System;
using System.Collections.Generic;
using System.Linq;

using BELRIRA.Core.FileSystem.LPKData;
using BELRIRA.Core.IO;

namespace BELRIRA.Core.FileSystem.Processors
{
  public class HexProcessor : AProcessor
  {
    readonly char[] HexDigits = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };

    internal override bool ExcludeThisFile(string filepath)
    {
      return false;
    }

    internal override bool TryProcess(string              filename,
                                      string              basepath,
                                      byte[]              data,
                                      EProcessingOptions  options,
                                      out ProcessedFile   processedFile)
    {
      processedFile = null;

      if (!CheckExtension(filename, ".hex"))
      {
        return false;
      }

      var datas    = new List<byte>();
      var scanner  = new StringScanner(data);

      var defines  = new Dictionary<string, byte[]>();

      while (!scanner.IsAtEnd)
      {
        scanner.ConsumeWhitespaceAndEOL();
        
        if (scanner.Match("#define"))
        {
          scanner.ConsumeWhitespace();
          if (!scanner.MatchIdentifier(out string id, true, true))
            throw new Exception("#define statement must include identifier and replacement in " + filename);
          
          scanner.ConsumeWhitespace();
          string rest_of_line = scanner.ConsumeLine();
          if (string.IsNullOrEmpty(rest_of_line))
            throw new Exception("#define statement must include identifier and replacement in " + filename);

          if (!TryParseDataLine(rest_of_line, defines, out byte[] replacement_data))
            throw new Exception("#define statement included unparseable data '" + rest_of_line + "' in " + filename);

          // A define is visible only to lines after it, and defining a name again replaces its
          // earlier bytes; a define's value may itself use earlier defines.
          defines[id] = replacement_data;
        }
        else if (scanner.Match("//"))
        {
          scanner.ConsumeLine();

        }
        else
        {
          string            current_line  = scanner.ConsumeLine();
          byte[]            line_data;

          if (!TryParseDataLine(current_line, defines, out line_data))
            throw new Exception("unparseable line '" + current_line + "' in " + filename);

          foreach (var d in line_data)
          {
            datas.Add(d);
          }
        }
      }

      options |= (EProcessingOptions.CompressionAllowed | EProcessingOptions.ObfuscatedData);

      processedFile = new ProcessedFile(filename, datas.ToArray(), options);
      return true;
    }

    /// <summary>
    /// Returns false, leaving parsedData null, when a token matches none of the forms; an empty
    /// line yields an empty array and adds nothing.
    /// </summary>
    bool TryParseDataLine(string data, Dictionary<string, byte[]> defines, out byte[] parsedData)
    {
      parsedData = null;
      var           scanner = new StringScanner(data);
      var           datas   = new List<byte>();

      while (!scanner.IsAtEnd)
      {
        scanner.ConsumeWhitespace();

        // Defines are tried before hex, so a name that is both a define and valid hex digits, such
        // as ab, expands to the define's bytes.
        if (MatchDefine(scanner, defines, out byte[] define_data))
        {
          foreach (var d in define_data) datas.Add(d);
        }
        else if (MatchHex(scanner, datas))
        {
        }
        else if (scanner.Match("\""))
        {
          // A quoted string is written as a 7-bit length followed by one byte per character.
          // Preindex sits just after the opening quote and the length excludes the closing one, so
          // a quoted hi becomes 02 68 69.
          int     preindex      = scanner.Index;

          while (!scanner.Match("\""))
          {
            if (scanner.IsAtEnd)
              return false;
            scanner.Advance();
          }

          int     length        = scanner.Index - preindex - 1;
          string  stringvalue   = scanner.Substring(preindex, length);
          WriteAsciiPrefix(datas, stringvalue);
        }
        else if (scanner.Match("//"))
        {
          break;
        }
        else
        {
          if (!scanner.IsAtEnd)
            return false;
        }          
      }

      parsedData = datas.ToArray();
      return true;
    }

    /// <summary>
    /// Restores the scanner index when the identifier is not a known define, so the same characters
    /// can still be tried as hex digits.
    /// </summary>
    bool MatchDefine(StringScanner scanner, Dictionary<string, byte[]> defines, out byte[] values)
    {
      values = null;
      int si = scanner.Index;

      if (scanner.MatchIdentifier(out string id, true, true))
      {
        if (!defines.TryGetValue(id, out values))
        {
          scanner.Index = si;
          return false;
        }

        return true;
      }

      return false;
    }

    /// <summary>
    /// Each new byte is inserted at the position where the run started, so a run of hex comes out
    /// reversed: aabbcc becomes cc bb aa. Returns true if at least one byte pair matched.
    /// </summary>
    bool MatchHex(StringScanner scanner, List<byte> datas)
    {
      var ri            = datas.Count;
      bool did_match    = false;
      while (MatchHexOneByte(scanner, out byte datum))
      {
        datas.Insert(ri, datum);
        did_match       = true;
      }
      return did_match;
    }

    bool MatchHexOneByte(StringScanner scanner, out byte value)
    {
      value       = 0;
      int si      = scanner.Index;
      char left, right;
      if (scanner.MatchDigit(out left, true) && scanner.MatchDigit(out right, true))
      {
        int right_value = Array.IndexOf(HexDigits, Char.ToLowerInvariant(right));
        int left_value = Array.IndexOf(HexDigits, Char.ToLowerInvariant(left));

        if (right_value == -1 || left_value == -1)
          return false;

        // The left digit becomes the high four bits: 3 and f give 0x3f.
        value = (byte)((left_value << 4) + right_value);

        return true;
      }

      scanner.Index = si;
      return false;
    }

    /// <summary>
    /// Writes the low seven bits first and sets the top bit on every byte but the last. For
    /// example, 300 becomes AC 02, and a negative value takes five bytes.
    /// </summary>
    void Write7BitInt(List<byte> data, int value)
    {
      uint x  =   unchecked((uint)value);

      while (x >= 128)
      {
        data.Add((byte)(x | 128));
        x >>= 7;
      }

      data.Add((byte)x);
    }

    /// <summary>
    /// A null string is written as empty, and each char keeps only its low eight bits.
    /// </summary>
    void WriteAsciiPrefix(List<byte> data, string value)
    {
      if (value == null)
        value = string.Empty;

      Write7BitInt(data, value.Length);

      foreach (char ch in value)
        data.Add((byte)ch);
    }
 
  }
}
