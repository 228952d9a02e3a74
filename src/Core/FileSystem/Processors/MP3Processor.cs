/*
 * Claims .mp3 files and passes their bytes through unchanged. Compression is switched off in the
 * options, and the other flags are kept as the caller passed them.
 */
using BELRIRA.Core.FileSystem.LPKData;

namespace BELRIRA.Core.FileSystem.Processors
{
  public class MP3Processor : AProcessor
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

      if (!CheckExtension(filename, ".mp3"))
      {
        return false;
      }

      // desc unset.. forced as non-compressing if it was given
      options          &= ~EProcessingOptions.CompressionAllowed;

      processedFile     = new ProcessedFile(filename, data, options);

      return true;
    }
  }
}
