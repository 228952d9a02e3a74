/*
 * Turns a .gcg.csv model list into one binary package that holds every geometry it names and every
 * object row. TryProcess reads each CSV row into a BelriraObjectEntry and collects the distinct
 * geometry paths in a set. WriteFile then lays out a header, a geometry section and a models
 * section. Each section starts with an offset table that is reserved first and filled in after its
 * entries are written, and the header's two section offsets are patched the same way. Every writer
 * therefore seeks back to patch and then restores the position to the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using BELRIRA.Assets.Geometry;
using BELRIRA.Core.FileSystem.Processors.ModelSupport;
using BELRIRA.Core.IO;

namespace BELRIRA.Core.FileSystem.Processors
{
  // The GCG CSV processor takes input files that are of the form these filenames
  // ending with .gcg.csv and produces output binary files of all of the models in the
  // GCG using the ObjParserAndWriter class in ModelSupport
  //
  // e.g the file Models/Sharwood/Sharwood.gcg.csv produces a binary file with all of the
  // models in the Sharwood area.

  class GcgCsvProcessor : AProcessor
  {
    /// <summary>
    /// One CSV row, copied as read; Flags always starts at 0 here, and the row's boolean columns
    /// are folded into Options.
    /// </summary>
    readonly struct BelriraObjectEntry
    {
      internal readonly uint            Flags;
      internal readonly string          Name;
      internal readonly string          Geometry;

      internal readonly string          Shader;
      internal readonly GcgOptions      Options;

      internal readonly string          Texture0;
      internal readonly string          Texture1;
      internal readonly string          Texture2;
      internal readonly string          Texture3;
      internal readonly string          Texture4;

      /// <summary>
      /// Reads the row the reader is currently on, so it must be built before the reader advances.
      /// Name is kept untrimmed, while the geometry, shader and texture names are trimmed.
      /// </summary>
      internal BelriraObjectEntry(CsvReaderEx csv)
      {
        Name        = csv.GetString("name", 0);
        Flags       = 0;
        Geometry    = csv.GetString("geometry", 0).Trim();
        Shader      = csv.GetString("shader", 0).Trim();
        Options     = 0;

        if (csv.GetBool("uv-xflip", 0)) Options |= GcgOptions.FlipUVX;
        if (csv.GetBool("uv-yflip", 0)) Options |= GcgOptions.FlipUVY;
        if (csv.GetBool("two-sided", 0)) Options |= GcgOptions.TwoSided;
        if (csv.GetBool("blocks", 0)) Options |= GcgOptions.CreateCollisionFromGeometry;

        Texture0    = csv.GetString("texture0", 0).Trim();
        Texture1    = csv.GetString("texture1", 0).Trim();
        Texture2    = csv.GetString("texture2", 0).Trim();
        Texture3    = csv.GetString("texture3", 0).Trim();
        Texture4    = csv.GetString("texture4", 0).Trim();
      }

      public override string ToString()
      {
        return Name;
      }

      /// <summary>
      /// Writes one object record with a fixed layout of tag, constants, booleans and five texture
      /// names. The shader follows a bool that says whether it is present and is written only when
      /// non-empty, so the record length depends on that column.
      /// </summary>
      internal void WriteToBelriraListFile(IWriter writer)
      {
        writer.WriteFourBytes("XPTo");
        writer.Write7BitInt(3);
        writer.Write(Flags);
        writer.WriteAsciiPrefix(Name);
        writer.Write7BitInt(1);
        writer.WriteAsciiPrefix(Geometry);
        if (String.IsNullOrEmpty(Shader))
        {
          writer.Write(false);
        }
        else
        {
          writer.Write(true);
          writer.WriteAsciiPrefix(Shader);
        }
        writer.Write(false);
        writer.Write(true);
        writer.Write7BitInt(5);
        writer.WriteAsciiPrefix(Texture0);
        writer.WriteAsciiPrefix(Texture1);
        writer.WriteAsciiPrefix(Texture2);
        writer.WriteAsciiPrefix(Texture3);
        writer.WriteAsciiPrefix(Texture4);
        writer.Write(false);
      }
    }

    /// <summary>
    /// Key for de-duplicating geometries: equality and hash use only Path. When several rows share
    /// a geometry, the set keeps the first row's Options and Flags and ignores the later ones. For
    /// example, a two-sided row using tree.obj followed by a one-sided row using tree.obj gives a
    /// single two-sided entry.
    /// </summary>
    readonly struct GeometryReference
    {
      internal readonly string          Path;
      internal readonly GcgOptions      Options;
      internal readonly uint            Flags;

      internal GeometryReference(string path, GcgOptions options, uint flags)
      {
        Path    = path;
        Options = options;
        Flags   = flags;
      }

      public override string ToString()
      {
        return Path;
      }

      public override bool Equals(object obj)
      {
        if (obj is GeometryReference rhs)
          if (rhs.Path == this.Path)
            return true;
        return false;
      }

      public override int GetHashCode()
      {
        return Path.GetHashCode();
      }
    }


    internal override bool ExcludeThisFile(string filepath)
    {
      return false;
    }

    internal override bool TryProcess(string    filename,
                                      string    basepath,
                                      byte[]    data,
                                      EProcessingOptions      options,
                                      out ProcessedFile       processedFile)
    {
      processedFile = null;

      // Checked directly instead of with CheckExtension, because Path.GetExtension would report
      // only .csv for these names; the match ignores case.
      if (!filename.ToLowerInvariant().EndsWith(".gcg.csv"))
      {
        return false;
      }

      var belriraObjects    = new List<BelriraObjectEntry>();
      var geometryRefs  = new HashSet<GeometryReference>();
      

      // The do-while builds an entry from the row the reader is already on before it calls
      // Advance, so the first row is used before any advance.
      using (var csv = CsvReaderEx.Open(filename, data)) do
      {
        var belriraObject   = new BelriraObjectEntry(csv);
        belriraObjects.Add(belriraObject);
        geometryRefs.Add(new GeometryReference(belriraObject.Geometry, belriraObject.Options, belriraObject.Flags));
      } while (csv.Advance());

      // ToList fixes one order of the distinct geometries, and that same list is used both to
      // write the geometries and to name the offset table entries.
      var outputData  = WriteFile(filename, basepath, belriraObjects, geometryRefs.ToList());
      if (outputData == null)
        return false;

      options &= ~EProcessingOptions.CompressionAllowed;  // we can't compress this yet, because the pre-processor isn't smart enough about belrira files

      processedFile = new ProcessedFile(filename, outputData, options);
      return true;
    }

    /// <summary>
    /// Returns the whole package as bytes: a tag, a 7-bit constant, two placeholder ints, then the
    /// geometry section and the models section.
    /// </summary>
    byte[] WriteFile(string                       filename,
                     string                       basepath,
                     List<BelriraObjectEntry>         objects,
                     List<GeometryReference>      orderedGeometries)
    {
      using (var ms = new MemoryStream())
      {
        using (var writer = new BinaryFileWriter(ms))
        {
          writer.WriteFourBytes("XPTx");
          writer.Write7BitInt(2);

          // Remembers where the two placeholder ints go, so they can be overwritten with the
          // absolute start offsets of both sections once their sizes are known.
          long offsetToModelsSection          = writer.Position;
          writer.Write(0);
          writer.Write(0);

          long objFilesSectionOffset          = writer.Position;
          WriteGeometries(writer, filename, basepath, orderedGeometries);
          long modelsSectionOffset            = writer.Position;
          WriteModels(writer, objects);
          long endOfFile                      = writer.Position;
          // Seeks back to patch the header with both section starts, then returns to the end so
          // the writer's position again matches the written length.
          writer.Position                     = offsetToModelsSection;
          writer.Write((int)objFilesSectionOffset);
          writer.Write((int)modelsSectionOffset);
          writer.Position                     = endOfFile;
        }

        // MemoryStream.ToArray returns the contents even after the stream is closed, so calling it
        // outside the writer's using block still yields the full output.
        return ms.ToArray();
      }
    }

    #region --xptmodel file writers--

    /// <summary>
    /// The offset recorded for each geometry is relative to base_, the start of the section, so it
    /// includes the size of the reserved table. The table is filled afterwards by seeking back to
    /// base_.
    /// </summary>
    static void WriteGeometries(BinaryFileWriter  writer,
                                string            filename,
                                string            basepath,
                                List<GeometryReference> orderedGeometries)
    {
      var          blocks  = new List<uint>();
      var          base_   = writer.Position;

      GcgConstants.ReserveOffsetTable(writer, orderedGeometries.Count);

      foreach (var model in orderedGeometries)
      {
        // Geometry paths are relative to the CSV's own folder. Basepath, filename
        // Models/Sharwood/Sharwood.gcg.csv and path tree.obj combine to
        // basepath/Models/Sharwood/tree.obj.
        string    model_path  = Path.Combine(basepath, Path.GetDirectoryName(filename), model.Path);

        blocks.Add((uint)(writer.Position - base_));
        Console.Write(" " + model.Path);
        ObjParserAndWriter.ReadObjFileAndWriteBelriraGeometry(writer, model.Path, model_path, model.Options, model.Flags);
      }

      long    t           = writer.Position;
      writer.Position     = base_;
      GcgConstants.WriteOffsetTable(writer, GetNamesOffsets(orderedGeometries, blocks));
      writer.Position     = t;
    }

    /// <summary>
    /// Uses the same reserve, write and patch pattern as WriteGeometries, with each object's offset
    /// taken relative to the section start and the table keyed by object Name.
    /// </summary>
    static void WriteModels(BinaryFileWriter  writer, List<BelriraObjectEntry> objects)
    {
      var          blocks  = new List<uint>();
      var          base_   = writer.Position;

      GcgConstants.ReserveOffsetTable(writer, objects.Count);

      foreach (var belriraObject in objects)
      {
        blocks.Add((uint)(writer.Position - base_));
        belriraObject.WriteToBelriraListFile(writer);
      }

      long t              = writer.Position;
      writer.Position     = base_;
      GcgConstants.WriteOffsetTable(writer, GetNamesOffsets(objects, blocks));
      writer.Position     = t;
    }

    #endregion

    #region --converters--

    /// <summary>
    /// Pairs the i-th item with the i-th recorded offset, so the offsets list must be filled in the
    /// same order as the items and be at least as long.
    /// </summary>
    static IEnumerable<Tuple<string, uint>> GetNamesOffsets(List<GeometryReference> objects, List<uint> offsets)
    {
      for (var i = 0; i < objects.Count;)
        yield return new Tuple<string, uint>(objects[i].Path, offsets[i++]);
    }

    static IEnumerable<Tuple<string, uint>> GetNamesOffsets(List<BelriraObjectEntry> objects, List<uint> offsets)
    {
      for (var i = 0; i < objects.Count;)
        yield return new Tuple<string, uint>(objects[i].Name, offsets[i++]);
    }

    #endregion

  }
}
