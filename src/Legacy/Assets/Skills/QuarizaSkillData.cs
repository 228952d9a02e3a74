/*
 * Loads all skills from one CSV file in which each skill takes 12 consecutive rows, one per level.
 * Load builds the 25 skills in order, and each constructor reads its name and per-level values and
 * then advances, so skill i starts at data row 12*i. For example, skill 2 begins at row 24.
 */
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.IO;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Legacy.Assets.Skills
{
	/// <summary>
	/// Skill and spell data storage used by Yserbius, Fountain Valley School & probably Clouds of Xeen.
	/// </summary>
	public class QuarizaSkillData : ISkillData
	{
		public const int SkillCount = 25;
		public const int LevelCount = 12;

		internal static QuarizaSkillData[] Load(LPKFileSystem fileSystem, string path)
		{
			CsvReaderEx csv = CsvReaderEx.Open(path, fileSystem.GetFileBytes(path), fieldsRow: 0, firstDataRow: 1);
			QuarizaSkillData[] rval = new QuarizaSkillData[SkillCount];
			// The order matters: each constructor consumes exactly LevelCount rows, so building
			// skills out of order would shift every later block.
			for (int i = 0; i < SkillCount; ++i)
				rval[i] = new QuarizaSkillData(csv, i);
			return rval;
		}

		public bool IsSpell => false;
		public ASkillLevel[] LevelData { get; private set; }
		public string Name { get; private set; }
		public int Index { get; private set; }

		public ETypeOfUse UseType(int levelZeroIndexed) => LevelData[levelZeroIndexed].UseType;
		public ETypeOfTarget TargetType(int levelZeroIndexed) => LevelData[levelZeroIndexed].TargetType;

		/// <summary>
		/// Replaces the use type on every level at once.
		/// </summary>
		public void OverrideUseType(ETypeOfUse useType)
		{
			foreach (var level in LevelData)
				level.UseType = useType;
		}

		/// <summary>
		/// AnyTime always passes; InCombatOnly passes only in combat and OutOfCombat only outside
		/// it. Any other use type returns false.
		/// </summary>
		public bool CanUse(bool inCombat, int levelZeroIndexed)
		{
			ETypeOfUse typ = UseType(levelZeroIndexed);
			if (typ == ETypeOfUse.AnyTime) return true;
			if (inCombat && typ == ETypeOfUse.InCombatOnly) return true;
			if (!inCombat && typ == ETypeOfUse.OutOfCombat) return true;
			return false;
		}

		private QuarizaSkillData(CsvReaderEx csv, int index)
		{
			// The name is taken from the first row of the skill's block, and Name columns on the
			// later rows are not read.
			Name = csv.GetString("Name");
			Index = index;
			LevelData = new QuarizaSkillLevel[LevelCount];
			for (int i = 0; i < LevelCount; ++i)
			{
				// Data0 is read as a signed byte and widened to the short ModValue1, so it stays
				// within -128 to 127.
				LevelData[i] = new QuarizaSkillLevel(
					csv.GetByte("UseType"),
					csv.GetByte("TargetType"),
					csv.GetSByteFromByte("Data0"),
					csv.GetSByteFromByte("Data1"),
					csv.GetSByteFromByte("Data2"),
					csv.GetSByteFromByte("Data3"));

				csv.Advance();
			}
		}

		public override string ToString() => Name;
	}
}
