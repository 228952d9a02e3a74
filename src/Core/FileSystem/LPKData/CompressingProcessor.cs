/*
 * The last processor: it takes every file that no other processor claimed, keeps its bytes as
 * they are and allows compression, so LPKWriter deflates it when that makes it smaller.
 */
using BELRIRA.Core.FileSystem.Processors;

namespace BELRIRA.Core.FileSystem.LPKData
{
  public class CompressingProcessor : AProcessor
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
      processedFile = new ProcessedFile(filename, data, options | EProcessingOptions.CompressionAllowed);
      return true;
    }
  }
}
