/*
 * Turns a C header (.h) that holds a byte array into the bytes themselves: comments are dropped,
 * and every number between the first { and the last } (hex as 0x.., or decimal, with an optional
 * u or l suffix) becomes one byte. The file keeps its name; compression is allowed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

using BELRIRA.Core.FileSystem.Processors;

namespace BELRIRA.Core.FileSystem.LPKData
{
  public class HtoBIN : AProcessor
  {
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

      if (!CheckExtension(filename, ".h"))
        return false;

      string text   = Regex.Replace(Encoding.ASCII.GetString(data), @"//[^\n]*|/\*.*?\*/", " ", RegexOptions.Singleline);
      int    start  = text.IndexOf('{');
      int    end    = text.LastIndexOf('}');
      if (start < 0 || end < start)
        throw new Exception("HtoBIN: no { } array in '" + filename + "'.");

      var bytes     = new List<byte>();
      foreach (string token in text.Substring(start + 1, end - start - 1).Split(new[] { ',', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
      {
        string number = token.TrimEnd('u', 'U', 'l', 'L');
        bytes.Add(number.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
          ? byte.Parse(number.Substring(2), NumberStyles.HexNumber)
          : (byte)int.Parse(number));
      }

      processedFile = new ProcessedFile(filename, bytes.ToArray(), options | EProcessingOptions.CompressionAllowed);
      return true;
    }
  }
}
