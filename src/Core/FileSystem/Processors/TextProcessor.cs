using System.Collections.Generic;

using BELRIRA.Core.FileSystem.LPKData;

namespace BELRIRA.Core.FileSystem.Processors
{
  public class TextProcessor : AProcessor
  {
    static readonly string[] _extensions = ".txt;.csv;.config;.fnt;.plist;.xml".Split(';');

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
      processedFile   = null;
            
      if (!CheckExtension(filename, _extensions))
      {
        return false;
      }

      options        |= EProcessingOptions.ObfuscatedData;

      var     newData     = new List<byte>();

      // replace all \r\n pairs and lone \r with \n
      for (int i = 0; i < data.Length; ++i)
      {
        // The length check stops a trailing \r from reading past the end. For example, a\r\nb\rc
        // becomes a\nb\nc, and a \n\r pair becomes two newlines.
        if (i < data.Length - 1 && data[i] == '\r' && data[i + 1] == '\n')
        {
          newData.Add((byte)'\n');
          ++i;
        }
        else if (data[i] == '\r')
        {
          newData.Add((byte)'\n');
        }
        else
        {
          newData.Add(data[i]);
        }
      }

      processedFile  = new ProcessedFile(filename, newData.ToArray(), options);
      return true;
    }
  }
}
