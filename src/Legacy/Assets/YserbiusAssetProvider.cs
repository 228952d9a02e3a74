/*
 * Concrete provider that answers the base asset provider's abstract members with fixed counts and
 * file paths for one game's data folder. It also overrides two hooks: item rows become YsItemInfo
 * objects, and one monster type index is remapped before use.
 */
using BELRIRA.Core.IO;
using BELRIRA.Core.IO.Compression;
using BELRIRA.Legacy.Assets.Items;

namespace BELRIRA.Legacy.Assets
{
	// Used to load data from the files Yserbius shipped with, and store that data in tool-agnostic classes
	internal class YserbiusAssetProvider : QuarizaAssetProvider
	{
		#region Properties
		internal override int MapCount => 34;

		internal override int MonsterNamesPerMap => 40;

		/// <summary>
		/// Type 46, which FixupMonsterType remaps, is equal to this count and is brought below it.
		/// </summary>
		internal override int MonsterLevelTypeCount => 46;

		internal override int MonsterLevelsPerType => 15;

		public override ushort FACES_BEGIN => 273;

		public override ushort NUM_HALOS => 1;

		public override ushort NUM_GENDERS => 2;

		public override ushort NUM_FACES => 11;

		public override ushort NUM_CLOTHINGS => 12;

		public override ushort NUM_HAIRS => 12;

		public override ushort NUM_NOSES => 2;

		public override ushort NUM_EYES => 4;

		public override ushort NUM_BEARDS => 6;

		protected override string FilePathAnimSeq => "Yserbius\\Data\\Anim_Seq.csv";

		protected override string FilePathFontData => "Yserbius\\Data\\Fonts.bin";

		/// <summary>
		/// Unlike the other data files, item data comes from the shared Common folder.
		/// </summary>
		protected override string FilePathItemData => "Common\\Data\\medievalands-itemdata - ys-item.csv";

		protected override string FilePathMonsterNameData => "Yserbius\\Data\\Monsters-Names.csv";

		protected override string FilePathMonsterLevelData => "Yserbius\\Data\\Monsters-Levels.csv";

		protected override string FilePathPalette => "Yserbius\\Textures\\Palette.bin";

		protected override string FilePathProgressionInitialData => "Yserbius\\Data\\Progression-Initial.csv";

		protected override string FilePathProgressionByLevelData => "Yserbius\\Data\\Progression-Levels.csv";

		protected override string FilePathSkillData => "Yserbius\\Data\\Skills.csv";

		protected override string FilePathSpellData => "Yserbius\\Data\\Spells.csv";

		protected override string FilePathTreasureTable => "Yserbius\\Data\\TreasureTable.csv";

		protected override string FilePathRogueAppearances => "Yserbius\\Data\\Rogue-Appearances.csv";
		#endregion

		#region Methods
		/// <summary>
		/// D4 pads the index to at least four digits, so index 7 maps to Yserbius\Maps\0007.bin; an
		/// index above 9999 simply gets more digits.
		/// </summary>
		internal override string GetPathForMapFile(int index) => $"Yserbius\\Maps\\{index:D4}.bin";

		protected override QuarizaItemInfo LoadQuarizaItemInfo(int index, CsvReaderEx csv) => new YsItemInfo(index, csv);
		/// <summary>
		/// Only type 46 is changed, and it becomes 16; every other value passes through untouched.
		/// </summary>
		protected override void FixupMonsterType(ref int type)
		{
			// Certain monsters in the Yserbius file have a significantly higher index,
			// in order to signal that their stats are unusually powerful (used on the last levels).
			if (type == 46) type = 16;
		}
		#endregion

		public YserbiusAssetProvider() : base()
		{
		}
	}
}
