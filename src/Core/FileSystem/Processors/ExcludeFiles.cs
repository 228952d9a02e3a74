/*
 * Keeps files out of packaging by matching regular expressions. It never converts anything,
 * because TryProcess always declines.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BELRIRA.Core.FileSystem.Processors
{
  public class ExcludeFiles : AProcessor
  {
    /// <summary>
    /// The patterns are unanchored regular expressions, so they match anywhere in the path: obj
    /// excludes any path that contains those letters. Each doubled backslash matches one literal
    /// backslash.
    /// </summary>
    readonly List<string>   _AlwaysExcludes   = new List<string>()
    {
      "legacy\\\\datamonsters-nameslevelscombined.csv",
      "solution\\\\",
      "thumbs.db",
      "\\.git.*",
      "readme.md",
      "docs\\\\",
      @"(.*)\.lpk",
      ".ds_store",
      @"\._(.*)",
      "obj"
    };

    internal override bool ExcludeThisFile(string filepath)
    {
      var     filepath_        = filepath.ToLower();

      for (int i = 0; i < _AlwaysExcludes.Count; ++i)
      {
        if (Regex.IsMatch(filepath_, _AlwaysExcludes[i])) return true;
      }

      // The second pass tests only the file name, in its original case.
      filepath_  = System.IO.Path.GetFileName(filepath);
      for (int i = 0; i < _AlwaysExcludes.Count; ++i)
      {
        if (Regex.IsMatch(filepath_, _AlwaysExcludes[i])) return true;
      }

      return false;
    }

    internal override bool TryProcess(string              filename,
                                      string              basepath,
                                      byte[]              data,
                                      EProcessingOptions  options,
                                      out ProcessedFile   processedFile)
    {
      processedFile   = null;
      return false;
    }
  }
}
