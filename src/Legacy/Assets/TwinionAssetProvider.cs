/*
 * Supplies the concrete file paths, table shapes and option counts that the base provider needs
 * for one data set. Every file is read from under Twinion folders except the item data, which
 * comes from a Common path. Items are built as TwItemInfo, and monster types are used as given
 * because FixupMonsterType is not overridden.
 */
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.IO;
using BELRIRA.Legacy.Assets.Items;
using BELRIRA.Legacy.Assets.Skills;

namespace BELRIRA.Legacy.Assets
{
	internal class TwinionAssetProvider : QuarizaAssetProvider
	{
		/// <summary>
		/// With 34 maps of 40 names each, name lookups address entries 0 to 1359; 46 types of 15
		/// levels address level rows 0 to 689.
		/// </summary>
		internal override int MapCount { get { return 34; } }
		internal override int MonsterNamesPerMap { get { return 40; } }
		internal override int MonsterLevelTypeCount { get { return 46; } }
		internal override int MonsterLevelsPerType { get { return 15; } }

		/// <summary>
		/// Through GetNext and GetPrevious these counts make gender cycle 0 to 1, face 0 to 12, and
		/// clothing and hair 0 to 14.
		/// </summary>
		public override ushort FACES_BEGIN { get { return 305; } }
		public override ushort NUM_HALOS { get { return 1; } }
		public override ushort NUM_GENDERS { get { return 2; } }
		public override ushort NUM_FACES { get { return 13; } }
		public override ushort NUM_CLOTHINGS { get { return 14; } }
		public override ushort NUM_HAIRS { get { return 14; } }
		public override ushort NUM_NOSES { get { return 2; } }
		public override ushort NUM_EYES { get { return 4; } }
		public override ushort NUM_BEARDS { get { return 6; } }


		protected override string FilePathAnimSeq { get { return "Twinion\\Data\\Anim_Seq.csv"; } }
		protected override string FilePathFontData { get { return "Twinion\\Data\\Fonts.bin"; } }
		protected override string FilePathItemData { get { return "Common\\Data\\medievalands-itemdata - tw-item.csv"; } }
		protected override string FilePathMonsterNameData { get { return "Twinion\\Data\\Monsters-Names.csv"; } }
		protected override string FilePathMonsterLevelData { get { return "Twinion\\Data\\Monsters-Levels.csv"; } }
		protected override string FilePathPalette { get { return "Twinion\\Textures\\Palette.bin"; } }
		protected override string FilePathProgressionInitialData { get { return "Twinion\\Data\\Progression-Initial.csv"; } }
		protected override string FilePathProgressionByLevelData { get { return "Twinion\\Data\\Progression-Levels.csv"; } }
		protected override string FilePathSkillData { get { return "Twinion\\Data\\Skills.csv"; } }
		protected override string FilePathSpellData { get { return "Twinion\\Data\\Spells.csv"; } }
		protected override string FilePathTreasureTable { get { return "Twinion\\Data\\TreasureTable.csv"; } }
		protected override string FilePathRogueAppearances { get { return "Twinion\\Data\\Rogue-Appearances.csv"; } }


		/// <summary>
		/// The index is zero-padded to four digits, so 7 gives Twinion\Maps\0007.bin.
		/// </summary>
		internal override string GetPathForMapFile(int index)
		{ return string.Format("Twinion\\Maps\\{0:D4}.bin", index); }

		protected override QuarizaItemInfo LoadQuarizaItemInfo(int index, CsvReaderEx csv)
		{ return new TwItemInfo(index, csv); }
	}
}
