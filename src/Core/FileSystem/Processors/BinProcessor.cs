/*
 * Passes binary files through unchanged, keeping the caller's options exactly as given.
 */
using System;

using BELRIRA.Core.FileSystem.LPKData;

namespace BELRIRA.Core.FileSystem.Processors
{
  public class BinProcessor : AProcessor
  {
    /// <summary>
    /// The trailing semicolon leaves an empty last entry, which CheckExtension matches against
    /// files with no extension, so those files also pass through here unchanged.
    /// </summary>
    static readonly string[] _extensions = ".bin;.exe;.dll;.xnb;.dylib;.osx;.map;".Split(';');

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
        return false;

      processedFile   = new ProcessedFile(filename, data, options);
      return true;
    }
  }
}
