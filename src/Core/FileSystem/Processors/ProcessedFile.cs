/*
 * What a processor made of one source file: its name, the bytes to store and the options that
 * tell LPKWriter how to store them (compression, chunking, obfuscation).
 */
namespace BELRIRA.Core.FileSystem.Processors
{
  internal class ProcessedFile
  {
    internal readonly string              Filename;
    internal readonly byte[]              Data;
    internal readonly EProcessingOptions  Options;

    internal ProcessedFile(string filename, byte[] data, EProcessingOptions options)
    {
      Filename  = filename;
      Data      = data;
      Options   = options;
    }
  }
}
