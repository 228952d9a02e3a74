/*
 * Routes one file through a fixed, ordered list of processors that every instance shares. A file
 * is excluded if any processor excludes it. Otherwise it is converted by the first enabled
 * processor whose TryProcess accepts it, so list order decides which converter handles overlapping
 * extensions.
 */
using BELRIRA.Core.FileSystem.LPKData;

namespace BELRIRA.Core.FileSystem.Processors
{
  // The AllProcessors singleton is the global singleton of _Processors that can move files
  // into the staging area on the filesystem.

  public class AllProcessors : AProcessor
  {
    private static readonly AProcessor[]       _Processors;

    static AllProcessors()
    {
      _Processors       = new AProcessor[]
      {
          new ExcludeFiles(),
          // it is important that the GcgCsv processor comes before the text processor, as .csv will match
          // .gcg.csv and fail as a well-formed csv.
          new GcgCsvProcessor(),
          
          new TextProcessor(),
          new HexProcessor(),
          
          new BinProcessor(),
          new HtoBIN(),

          new PngProcessor(), // this takes CPU time....
          new MP3Processor(),
          new WAVProcessor(),

          // this processor compresses data, it should come last
          new CompressingProcessor()
      };
    }

    /// <summary>
    /// Asks every processor, including disabled ones, because IsEnabled is checked only in
    /// TryProcess.
    /// </summary>
    internal override bool ExcludeThisFile(string filepath)
    {
      foreach (var processor in _Processors)
      {
        if (processor.ExcludeThisFile(filepath))
        {
          return true;
        }
      }

      return false;
    }

    internal override bool TryProcess(string             filename, 
                                      string             basepath,
                                      byte[]             data, 
                                      EProcessingOptions options, 
                                      out ProcessedFile  processedFile)
    {
      foreach (var processor in _Processors)
      {
        if (!processor.IsEnabled)
          continue;

        // Each processor receives the original options by value, so a processor that declines
        // leaves no change behind for the next one.
        if (processor.TryProcess(filename, basepath, data, options, out processedFile))
        {
          return true;
        }
      }

      // No processor claimed the file, so the caller gets null and false.
      processedFile = null;
      return false;
    }
  }
}
