/*
 * Loads the whole monster-name table from one CSV file, with field names on row 0 and data from
 * row 1. Each data row becomes one QuarizaMonsterName with its columns copied into fields.
 */
using BELRIRA.Core.FileSystem;

namespace BELRIRA.Legacy.Assets.OriginalGame
{
	public class QuarizaMonsterName
	{
		public byte Map;
		public byte Idx;
		public string NameSingle;
		public string NamePlural;
		public ushort MonTyp;
		public ushort MonLvl;
		public ushort MonLvlRnd;
		public ushort Count;
		public ushort Adds;
		public ushort ChanceFlee;
		public ushort ChanceCast;
		public ushort ChanceDrop;
		public int XP;
		public int Gold;

		internal static QuarizaMonsterName[] Load(LPKFileSystem filesystem, string path)
		{
			Core.IO.CsvReaderEx csv = Core.IO.CsvReaderEx.Open(path, filesystem.GetFileBytes(path), fieldsRow: 0, firstDataRow: 1);
			// The array length and the loop bound both come from LineCount, so each element
			// corresponds to one data row in file order.
			QuarizaMonsterName[] rval = new QuarizaMonsterName[csv.LineCount];
			for (int i = 0; i < csv.LineCount; ++i)
			{
				rval[i] = new QuarizaMonsterName()
				{
					Map = csv.GetByte("Map"),
					Idx = csv.GetByte("Idx"),
					NameSingle = csv.GetString("NameSingle"),
					NamePlural = csv.GetString("NamePlural"),
					MonTyp = csv.GetUshort("Typ"),
					MonLvl = csv.GetUshort("Lvl"),
					MonLvlRnd = csv.GetUshort("LvlRnd"),
					Count = csv.GetUshort("Count"),
					Adds = csv.GetUshort("Adds"),
					ChanceFlee = csv.GetUshort("Flee%"),
					ChanceCast = csv.GetUshort("Cast%"),
					ChanceDrop = csv.GetUshort("Drop%"),
					XP = csv.GetInt("XP"),
					Gold = csv.GetInt("Gold"),
				};
				// Advancing after the initializer makes the next element read the next row.
				csv.Advance();
			}
			return rval;
		}
	}
}
