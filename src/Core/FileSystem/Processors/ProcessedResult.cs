/*
 * Holds the outcome for one file: either a converted ProcessedFile with its source bytes, or a
 * hash and block entry from verification. The constructor that is called decides which of the two
 * it holds.
 */
using BELRIRA.Core.FileSystem.LPKData;

namespace BELRIRA.Core.FileSystem.Processors
{
  internal class ProcessedResult
  {
    public readonly string                Filename; 
    public readonly int                   Index; 
    public readonly ProcessedFile         Processed;
    public readonly LPKHashEntry          VerfiedHash;
    public readonly LPKBlockEntry         VerifiedBlock;

    private byte[]                        _Filedata;
    public byte[]                         Filedata => _Filedata;

    /// <summary>
    /// Both flags come from which constructor ran: the first sets Processed, and the second sets
    /// VerfiedHash.
    /// </summary>
    public bool                           WasProcessed =>     Processed != null;
    public bool                           DidVerifyIntermediate => VerfiedHash != null;

    public ProcessedResult(string filename, byte[] filedata, int index, ProcessedFile processed)
    {
      Filename      = filename;
      _Filedata     = filedata;
      Index         = index;
      Processed     = processed;
      VerfiedHash   = null;
      VerifiedBlock = null;
    }

    public ProcessedResult(string filename, int index, LPKHashEntry hash, LPKBlockEntry block)
    {
      Filename      = filename;
      _Filedata     = null;
      Index         = index;
      Processed     = null;     
      VerfiedHash   = hash;
      VerifiedBlock = block;
    }

    /// <summary>
    /// Drops the reference to the file bytes while keeping the rest of the result.
    /// </summary>
    public void ClearData()
    {
      _Filedata     = null;
    }
  }
}
