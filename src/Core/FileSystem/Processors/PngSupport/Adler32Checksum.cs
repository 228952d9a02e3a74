/*
 * Computes an Adler-32 checksum of a byte sequence.
 */
using System.Collections.Generic;

namespace BELRIRA.Core.FileSystem.Processors.PngSupport
{
  public static class Adler32Checksum
  {
    /// <summary>Largest prime number that is less than 65536.</summary>
    private const int AdlerModulus = 65521;

    // http://www.ietf.org/rfc/rfc1950.txt
    public static int Calculate(IEnumerable<byte> data, int length = -1)
    {
      int s1 = 1;
      int s2 = 0;
      int ndx = 0;

      foreach (byte b in data)
      {
        // A positive length stops after that many bytes; -1 or 0 reads the whole sequence.
        if (length > 0 && ndx == length)
          break;

        s1 = (s1 + b) % AdlerModulus;
        s2 = (s1 + s2) % AdlerModulus;

        ndx++;
      }

      // s2 can reach 65520, so in an unchecked context the product wraps, and the int holds the
      // same 32 bits as the unsigned checksum, which may be negative. Empty input gives 1.
      return s2 * 65536 + s1;
    }
  }
}
