/*
 * Claims .wav files and passes their bytes through unchanged, with compression removed from the
 * options and every other flag kept.
 */
using BELRIRA.Core.FileSystem.LPKData;

namespace BELRIRA.Core.FileSystem.Processors
{
  public class WAVProcessor : AProcessor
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

      if (!CheckExtension(filename, ".wav"))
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
