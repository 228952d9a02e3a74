/*
 * Decodes a PNG to a pixel array and re-encodes it with BelriraTextureEncoder, so the package
 * holds the encoder's output rather than the PNG bytes.
 */
using System;

using BELRIRA.Core.FileSystem.LPKData;
using BELRIRA.Core.FileSystem.Processors.PngSupport;
using BELRIRA.Assets;

namespace BELRIRA.Core.FileSystem.Processors
{
  public class PngProcessor : AProcessor
  {
    internal override bool TryProcess(string               filename,
                                      string               basepath,
                                      byte[]               data, 
                                      EProcessingOptions   options,
                                      out ProcessedFile    processedFile)
    {
      processedFile = null;

      if (!CheckExtension(filename, ".png"))
      {
        return false;
      }

      // A file named .png that cannot be opened throws an exception instead of being passed on to
      // other processors.
      var png  = Png.Open(data, null);
      if (png == null)
        throw new Exception("PngProcessor: failed to open '" + filename + "'. Must be in PNG format.");

      int width     = png.Width;
      int height    = png.Height;
      // The buffer holds one uint per pixel before GetCanvas fills it.
      uint[] pixels = new uint[width * height];

      png.GetCanvas(ref pixels);

      byte[] encoded_data;
      // If encoding fails, the method returns false, so AllProcessors moves on to the later
      // processors in its list. On success the output is flagged for chunked compression.
      if (BelriraTextureEncoder.Encode(filename, width, height, pixels, out encoded_data))
      {
        options |= EProcessingOptions.CompressionChunked_SupportedByThisDecoder;
        processedFile = new ProcessedFile(filename, encoded_data, options);
        return true;
      }

      return false;
    }

    internal override bool ExcludeThisFile(string filepath)
    {
      return false;
    }
  }
}
