/*
 * Base for every file converter. A subclass claims a file in TryProcess and may veto it in
 * ExcludeThisFile, and the protected helpers append values to a byte list in little-endian or
 * 7-bit form.
 */
using System;
using System.Collections.Generic;
using System.IO;

using BELRIRA.Core.FileSystem.LPKData;

namespace BELRIRA.Core.FileSystem.Processors
{
  public abstract class AProcessor
  {
    internal abstract bool TryProcess(string               filename, 
                                      string               basepath,
                                      byte[]               data, 
                                      EProcessingOptions   options, 
                                      out ProcessedFile    processedFile);

    internal abstract bool ExcludeThisFile(string filepath);

    internal virtual bool  IsEnabled =>  true;
    
    /// <summary>
    /// Compares only the last extension and ignores case, so a.gcg.csv counts as .csv, and a file
    /// with no extension matches an empty entry in the list.
    /// </summary>
    internal static bool CheckExtension(string filename, params string [] expectedlist)
    {
      string extension    = Path.GetExtension(filename).ToLower();

      foreach (string ext in expectedlist)
      {
        if (extension == ext.ToLower())
        {
          return true;
        }
      }

      return false;
    }

    protected void AddValueToByteList(List<byte> data, byte value)
    {
      data.Add(value);
    }

    /// <summary>
    /// Little-endian order: 0x1234 adds 34 and then 12.
    /// </summary>
    protected void AddValueToByteList(List<byte> data, ushort value)
    {
      for (int i = 0; i < 2; ++i)
      {
        data.Add((byte)(value & 0xFF));
        value = (ushort)(value >> 8);
      }
    }

    protected void AddValueToByteList(List<byte> data, uint value)
    {
      for (int i = 0; i < 4; ++i)
      {
        data.Add((byte)(value & 0xFF));
        value = value >> 8;
      }
    }

    /// <summary>
    /// Uses the same 7-bit encoding as HexProcessor's Write7BitInt: 300 gives AC 02, and a negative
    /// value takes five bytes.
    /// </summary>
    protected void AddValueToByteList_7BitInt(List<byte> data, int value)
    {
      uint x  =   unchecked((uint)value);

      while (x >= 128)
      {
        data.Add((byte)(x | 128));
        x >>= 7;
      }

      data.Add((byte)x);
    }
  }
}
