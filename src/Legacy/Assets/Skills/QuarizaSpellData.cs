/*
 * Loads all spells from one CSV file laid out like the skill file: 24 spells, each using 12
 * consecutive rows, one per level, read in order by Load. Each level keeps its own mana cost, use
 * type, target type and three values. ManaCost and CanUse look up the zero-based level in
 * LevelData.
 */
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.IO;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Legacy.Assets.Skills
{
	/// <summary>
	/// Spell data storage used by Yserbius, Fountain Valley School & probably Clouds of Xeen.
	/// </summary>
	public class QuarizaSpellData : ISkillData
	{
		internal const int SpellCount = 24;
		internal const int LevelCount = 12;

		internal static QuarizaSpellData[] Load(LPKFileSystem fileSystem, string path)
		{
			CsvReaderEx csv = CsvReaderEx.Open(path, fileSystem.GetFileBytes(path), fieldsRow: 0, firstDataRow: 1);
			QuarizaSpellData[] rval = new QuarizaSpellData[SpellCount];
			for (int i = 0; i < SpellCount; ++i)
				rval[i] = new QuarizaSpellData(csv, i);
			return rval;
		}

		public bool IsSpell => true;
		public ASkillLevel[] LevelData { get; private set; }
		public string Name { get; private set; }
		public int Index { get; private set; }

		/// <summary>
		/// LevelData is filled only with QuarizaSpellLevel objects by the constructor, so the cast
		/// finds a spell level for every index from 0 to 11.
		/// </summary>
		public int ManaCost(int levelZeroIndexed) => (LevelData[levelZeroIndexed] as QuarizaSpellLevel).ManaCost;

		public ETypeOfUse UseType(int levelZeroIndexed) => LevelData[levelZeroIndexed].UseType;
		public ETypeOfTarget TargetType(int levelZeroIndexed) => LevelData[levelZeroIndexed].TargetType;

		/// <summary>
		/// Works the same way as the skill check: AnyTime always passes, and the two
		/// combat-specific types pass only in the matching state.
		/// </summary>
		public bool CanUse(bool inCombat, int levelZeroIndexed)
		{
			ETypeOfUse typ = UseType(levelZeroIndexed);
			if (typ == ETypeOfUse.AnyTime) return true;
			if (inCombat && typ == ETypeOfUse.InCombatOnly) return true;
			if (!inCombat && typ == ETypeOfUse.OutOfCombat) return true;
			return false;
		}

		private QuarizaSpellData(CsvReaderEx csv, int index)
		{
			Index = index;
			// The name comes from the first row of the spell's 12-row block.
			Name = csv.GetString("Name");
			LevelData = new QuarizaSpellLevel[LevelCount];
			for (int i = 0; i < LevelCount; ++i)
			{
				// Data0 is built from two byte columns as hi*256+lo and then cast to short: hi 1,
				// lo 44 gives 300, and hi 0xFF, lo 0xFE gives -2.
				LevelData[i] = new QuarizaSpellLevel(
					csv.GetByte("Mana"),
					csv.GetByte("UseType"),
					csv.GetByte("TargetType"),
					(short)((csv.GetByte("Data0_hi") << 8) | csv.GetByte("Data0_lo")),
					csv.GetSByteFromByte("Data1"),
					csv.GetSByteFromByte("Data2"));
				csv.Advance();
			}
		}

		public override string ToString() => Name;
	}
}
