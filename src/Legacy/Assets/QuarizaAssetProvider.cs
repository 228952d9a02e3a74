/*
 * Loads game data tables from an LPK file system on first use and serves them by index. Subclasses
 * supply every file path, the counts that shape the flat arrays, a monster-type remap hook and the
 * item-row parser. Each getter checks its private cache field and, while that field is null,
 * parses the whole CSV into an array. It then range-checks the caller's index and returns one
 * element, null, or a clamped or fallback row. The class also holds a fixed appearance-to-portrait
 * mapping and wrap-around stepping for character options.
 */
using BELRIRA.Core;
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.IO;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Items;
using BELRIRA.Legacy.Assets.Maps;
using BELRIRA.Legacy.Assets.OriginalGame;
using BELRIRA.Legacy.Assets.Skills;

namespace BELRIRA.Legacy.Assets
{
	internal abstract class QuarizaAssetProvider
	{
		/// <summary>
		/// Option kinds passed as the index argument of GetNext and GetPrevious; TYPE_HALO has no
		/// case in either switch.
		/// </summary>
		public const ushort TYPE_GENDER = 0;
		public const ushort TYPE_FACE = 1;
		public const ushort TYPE_CLOTHING = 2;
		public const ushort TYPE_HAIR = 3;
		public const ushort TYPE_NOSE = 4;
		public const ushort TYPE_EYES = 5;
		public const ushort TYPE_BEARD = 6;
		public const ushort TYPE_HALO = 7;
		public const ushort GENDER_FEMALE = 0;

		/// <summary>
		/// Strides and bounds for the flat monster arrays: a name sits at map * MonsterNamesPerMap
		/// + idx and a level row at type * MonsterLevelsPerType + level, so these counts must match
		/// how the CSV rows are ordered.
		/// </summary>
		internal abstract int MapCount { get; }
		internal abstract int MonsterNamesPerMap { get; }
		internal abstract int MonsterLevelTypeCount { get; }
		internal abstract int MonsterLevelsPerType { get; }

		protected abstract string FilePathAnimSeq { get; }
		protected abstract string FilePathFontData { get; }
		protected abstract string FilePathItemData { get; }
		protected abstract string FilePathMonsterNameData { get; }
		protected abstract string FilePathMonsterLevelData { get; }
		protected abstract string FilePathPalette { get; }
		protected abstract string FilePathProgressionInitialData { get; }
		protected abstract string FilePathProgressionByLevelData { get; }
		protected abstract string FilePathSkillData { get; }
		protected abstract string FilePathSpellData { get; }
		protected abstract string FilePathTreasureTable { get; }
		protected abstract string FilePathRogueAppearances { get; }


		/// <summary>
		/// Lazily filled caches, one per table, where null means not yet loaded. Each is assigned
		/// only after its whole array is built, so a load that throws leaves the field null and the
		/// next call tries again.
		/// </summary>
		private QuarizaAnimationData[] _AnimationSequences;
		private QuarizaItemInfo[] _ItemInfo;
		private QuarizaSkillData[] _SkillData;
		private QuarizaSpellData[] _SpellData;
		private QuarizaProgInitial[] _ProgInitial;
		private QuarizaProgLevel[] _ProgLevel;
		private QuarizaMonsterName[] _MonsterNames;
		private QuarizaMonsterLevel[] _MonsterLevels;
		private QuarizaTreasureTable[] _TreasureTables;
		private QuarizaRogueAppearance[] _RogueAppearances;


		/// <summary>
		/// The file system is looked up from CoreBusServices on every call rather than held, so
		/// each load goes through whichever instance is registered at that moment.
		/// </summary>
		private LPKFileSystem GetFileSystem()
		{ return CoreBusServices.Get<LPKFileSystem>(true); }

		/// <summary>
		/// Returns the QuarizaAnimationData at the given index.
		/// A negative or out of range index, or an unused sequence, returns null.
		/// </summary>
		/// <param name="sequenceIndex"></param>
		/// <returns>A null if the index is invalid</returns>
		public QuarizaAnimationData GetAnimSequence(int sequenceIndex)
		{
			if (_AnimationSequences == null)
			{
				// Row 0 holds field names and data starts at row 1; each loop pass reads the
				// current row before calling Advance, so that order must be kept.
				CsvReaderEx csv = CsvReaderEx.Open(FilePathAnimSeq, GetFileSystem().GetFileBytes(FilePathAnimSeq), fieldsRow: 0, firstDataRow: 1, separator: ',');

				QuarizaAnimationData[] seq = new QuarizaAnimationData[csv.LineCount];
				for (int i = 0; i < csv.LineCount; i++)
				{
					// The texture name comes from the row index padded to at least two digits: row
					// 3 gives anim-03 and row 123 gives anim-123.
					seq[i] = new QuarizaAnimationData($"Textures\\Anims\\anim-{i:D2}", csv.GetUshorts());
					csv.Advance();
				}

				_AnimationSequences = seq;
			}

			// A row whose Start is 250 returns null just like an out-of-range index, so callers
			// cannot tell the two cases apart.
			if (sequenceIndex < 0 || sequenceIndex >= _AnimationSequences.Length || _AnimationSequences[sequenceIndex].Start == 250)
			{
				return null;
			}

			return _AnimationSequences[sequenceIndex];
		}

		public byte[] GetFontData()
		{ return GetFileSystem().GetFileBytes(FilePathFontData); }

		/// <summary>
		/// Gets an item info by index
		/// </summary>
		/// <param name="infoIndex"></param>
		/// <returns>the first item info if index not in the range</returns>
		public QuarizaItemInfo GetItemInfo(int infoIndex)
		{
			// Rows are parsed through the abstract LoadQuarizaItemInfo, so the subclass decides
			// the concrete item type for each row index. The fallback to entry 0 below relies on
			// the file having at least one data row.
			if (_ItemInfo == null)
			{
				CsvReaderEx csv = CsvReaderEx.Open(FilePathItemData, GetFileSystem().GetFileBytes(FilePathItemData), fieldsRow: 0, firstDataRow: 1, separator: ',');

				QuarizaItemInfo[] seq = new QuarizaItemInfo[csv.LineCount];
				for (int i = 0; i < csv.LineCount; i++)
				{
					seq[i] = this.LoadQuarizaItemInfo(i, csv);
					csv.Advance();
				}

				_ItemInfo = seq;
			}

			// If out of range, just show the un-Id'ed run one..
			if (infoIndex < 0 || infoIndex >= _ItemInfo.Length)
			{ return _ItemInfo[0]; }

			return _ItemInfo[infoIndex];
		}

		/// <summary>
		/// Returns the QuarizaMonsterName at a given map and location (0-39??)
		/// </summary>
		/// <param name="map">The map location of monsters</param>
		/// <param name="idx">The index of the monster to get</param>
		/// <returns></returns>
		public QuarizaMonsterName GetMonsterNameData(int map, int idx)
		{
			// The name table is loaded before the range check, so even a call with an invalid map
			// or idx triggers the one-time load.
			if (_MonsterNames == null)
			{ _MonsterNames = QuarizaMonsterName.Load(GetFileSystem(), FilePathMonsterNameData); }

			if (map < 0 || map >= this.MapCount || idx < 0 || idx >= this.MonsterNamesPerMap)
			{ return null; }

			// Example with 40 names per map: map 2, idx 5 reads entry 2 * 40 + 5 = 85. Bounds come
			// from MapCount and MonsterNamesPerMap, not from the loaded array's length.
			return _MonsterNames[map * this.MonsterNamesPerMap + idx];
		}

		/// <summary>
		/// Returns the QuarizaMonsterLevel at a given type and level
		/// </summary>
		/// <param name="type">1-based</param>
		/// <param name="level">1-based</param>
		/// <returns></returns>
		public QuarizaMonsterLevel GetMonsterLevelData(int type, int level)
		{
			// Adjust to 0-based.
			type--;
			// Remap non-sequential monsters into a sequential range.
			FixupMonsterType(ref type);
			// Adjust to 0-based.
			level--;

			// No separator argument is passed here, so the reader's default applies, unlike the
			// comma given for animations and items.
			if (this._MonsterLevels == null)
			{
				CsvReaderEx csv = CsvReaderEx.Open(FilePathMonsterLevelData, GetFileSystem().GetFileBytes(FilePathMonsterLevelData), fieldsRow: 0, firstDataRow: 1);

				QuarizaMonsterLevel[] seq = new QuarizaMonsterLevel[csv.LineCount];
				for (int i = 0; i < csv.LineCount; i++)
				{
					seq[i] = new QuarizaMonsterLevel(csv);
					csv.Advance();
				}
				this._MonsterLevels = seq;
			}

			// The check runs on the decremented and remapped values, so with no remap the valid
			// inputs are type 1 to MonsterLevelTypeCount and level 1 to MonsterLevelsPerType; a 0
			// for either becomes -1 and returns null.
			if (type < 0 || type >= this.MonsterLevelTypeCount || level < 0 || level >= this.MonsterLevelsPerType)
			{ return null; }

			// Example with 15 levels per type and no remap: type 3, level 2 become 2 and 1, giving
			// row 2 * 15 + 1 = 31.
			return _MonsterLevels[type * this.MonsterLevelsPerType + level];
		}
		/// <summary>
		/// Runs after type is made 0-based and before the bounds check. The default leaves type
		/// unchanged, and an override can move a type number into the sequential range the table
		/// uses.
		/// </summary>
		protected virtual void FixupMonsterType(ref int type) { }

		public QuarizaProgInitial GetProgressionInitial(int race, int charClass)
		{
			if (_ProgInitial == null)
			{
				CsvReaderEx csv = CsvReaderEx.Open(FilePathProgressionInitialData, GetFileSystem().GetFileBytes(FilePathProgressionInitialData), fieldsRow: 0, firstDataRow: 1);

				QuarizaProgInitial[] seq = new QuarizaProgInitial[csv.LineCount];
				for (int i = 0; i < csv.LineCount; i++)
				{
					seq[i] = new QuarizaProgInitial(csv);
					csv.Advance();
				}
				_ProgInitial = seq;
			}

			// Eight races and six classes are fixed here, not taken from overridable counts.
			if (race < 0 || race >= 8 || charClass < 0 || charClass >= 6)
			{ return null; }

			// Rows are grouped by class with eight races each: class 2, race 3 reads row 2 * 8 + 3
			// = 19.
			return _ProgInitial[charClass * 8 + race];
		}

		public QuarizaProgLevel GetProgressionLevel(int charClass, int level)
		{
			if (_ProgLevel == null)
			{
				CsvReaderEx csv = CsvReaderEx.Open(FilePathProgressionByLevelData, GetFileSystem().GetFileBytes(FilePathProgressionByLevelData), fieldsRow: 0, firstDataRow: 1);

				QuarizaProgLevel[] list = new QuarizaProgLevel[csv.LineCount];
				for (int i = 0; i < csv.LineCount; i++)
				{
					list[i] = new QuarizaProgLevel(csv);
					csv.Advance();
				}
				_ProgLevel = list;
			}

			// charClass 0-5
			// level 1-25
			if (charClass < 0 || charClass >= 6)
			{ return null; }

			// A negative level returns row 0 whatever charClass is, while a level above 25 is
			// clamped to 25 within the class's own block.
			if (level < 0)
			{ return _ProgLevel[0]; }

			if (level > 25)
			{ level = 25; }

			// Each class owns 26 rows for levels 0 to 25: class 1 at level 30 clamps to 25 and
			// reads row 1 * 26 + 25 = 51.
			return _ProgLevel[charClass * 26 + level];
		}

		public ISkillData GetSkillData(int skillID)
		{
			// Read Skills before Spells - Skills does the override of Backup Head BeforeCombat.
			if (this._SkillData == null)
			{
				this._SkillData = QuarizaSkillData.Load(GetFileSystem(), this.FilePathSkillData);
				// The override is applied once to the cached object right after loading, so every
				// later call sees the changed use type. It needs the skill file to have at least
				// five rows.
				this._SkillData[4].OverrideUseType(ETypeOfUse.InCombatOnly); // Override "Backup head"
			}

			// 0-based internally
			if (skillID < 0 || skillID >= _SkillData.Length)
			{ return null; }

			return _SkillData[skillID];
		}

		public ISkillData GetSpellData(int spellID)
		{
			if (_SpellData == null)
			{ _SpellData = QuarizaSpellData.Load(GetFileSystem(), FilePathSpellData); }

			// 0-based internally?
			if (spellID < 0 || spellID >= _SpellData.Length)
			{ return null; }

			return _SpellData[spellID];
		}

		/// <summary>
		/// Returns the map for the given map index
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public QuarizaMap GetMap(int index, QuarizaMapTile.TileLoadHandler handler)
		{
			// Maps are not cached: each call builds a new QuarizaMap from a fresh file reader for
			// the subclass-provided path and passes the tile handler through.
			string filePath = this.GetPathForMapFile(index);
			return new QuarizaMap(this.GetFileSystem().GetFileReader(filePath), handler);
		}

		internal abstract string GetPathForMapFile(int index);

		/// <summary>
		/// Returns the treasure table at the given index
		/// </summary>
		/// <param name="index"></param>
		/// <returns>The table, or NULL if out of range of TreasureTable.csv</returns>
		public ushort[] GetTreasureTable(int index)
		{
			if (_TreasureTables == null)
			{
				// Both the fields row and the first data row are 0, so the file's first line is
				// also read as a table. Each table receives its row index i.
				CsvReaderEx csv = CsvReaderEx.Open(FilePathTreasureTable, GetFileSystem().GetFileBytes(FilePathTreasureTable), 0, firstDataRow: 0);

				QuarizaTreasureTable[] seq = new QuarizaTreasureTable[csv.LineCount];
				for (int i = 0; i < csv.LineCount; i++)
				{
					// 1 based on index, but I load it from the CSV file, so it's fine..
					seq[i] = new QuarizaTreasureTable(i, csv);
					csv.Advance();
				}

				_TreasureTables = seq;
			}

			if (index < 0 || index >= _TreasureTables.Length)
			{ return null; }

			return _TreasureTables[index].Table;
		}

		public QuarizaRogueAppearance GetRogueApearance(int index)
		{
			if (_RogueAppearances == null)
			{
				CsvReaderEx csv = CsvReaderEx.Open(FilePathRogueAppearances, GetFileSystem().GetFileBytes(FilePathRogueAppearances), fieldsRow: 0, firstDataRow: 1);

				QuarizaRogueAppearance[] seq = new QuarizaRogueAppearance[csv.LineCount];
				for (int i = 0; i < csv.LineCount; i++)
				{
					seq[i] = new QuarizaRogueAppearance(csv);
					csv.Advance();
				}
				_RogueAppearances = seq;
			}

			if (index < 0 || index >= _RogueAppearances.Length)
			{ return null; }

			return _RogueAppearances[index];
		}

		public void GetAppearanceInfo(int quarizaAppearanceId, out bool isRogueGallery, out int  portraitIndex)
		{
			// The order of the tests matters. Ids 66 and up map to themselves and 47 maps to
			// portrait 67. Ids up to 21, negatives included, shift up by 19. Every other id (22 to
			// 65 except 47) goes to the rogue gallery shifted down by 22. Examples: 10 gives
			// portrait 29, 30 gives rogue entry 8, 70 gives portrait 70, -1 gives portrait 18.
			if(quarizaAppearanceId >= 66)
			{
				isRogueGallery = false;
				portraitIndex = quarizaAppearanceId;
			}
			else if(quarizaAppearanceId == 47)
			{
				isRogueGallery = false;
				portraitIndex = 67;
			}
			else if(quarizaAppearanceId <= 21)
			{
				isRogueGallery = false;
				portraitIndex = quarizaAppearanceId + 19;
			}
			else
			{
				isRogueGallery = true;
				portraitIndex = quarizaAppearanceId - 22;
			}
		}



		/// <summary>
		/// Clamps only from above: Limit(20, 14) returns 14 and Limit(5, 14) returns 5.
		/// </summary>
		public ushort Limit(ushort value, ushort max)
		{
			if (value > max)
			{ value = max; }
			return value;
		}

		/// <summary>
		/// Counts each subclass supplies for the option kinds; FACES_BEGIN and NUM_HALOS are not
		/// read by the stepping methods in this class.
		/// </summary>
		public abstract ushort FACES_BEGIN { get; }
		public abstract ushort NUM_HALOS { get; }
		public abstract ushort NUM_GENDERS { get; }
		public abstract ushort NUM_FACES { get; }
		public abstract ushort NUM_CLOTHINGS { get; }
		public abstract ushort NUM_HAIRS { get; }
		public abstract ushort NUM_NOSES { get; }
		public abstract ushort NUM_EYES { get; }
		public abstract ushort NUM_BEARDS { get; }

		/// <summary>
		/// Called once per item data row with that row's index while the reader is positioned on
		/// it.
		/// </summary>
		protected abstract QuarizaItemInfo LoadQuarizaItemInfo(int index, CsvReaderEx csv);

		/// <summary>
		/// Steps an option down by one and wraps below 0 to the top value. Gender and face run from
		/// 0 to count minus 1, while clothing, hair, nose, eyes and beard run from 0 to the count
		/// itself, matching the &lt;= tests in GetNext.
		/// </summary>
		public ushort GetPrevious(int index, ushort value)
		{
			value--;
			// Decrementing a ushort 0 wraps to 0xFFFF, which is how the wrap is detected; any
			// other value is just decremented with no upper-bound check. Example with 14
			// clothings: 0 gives 14.
			if (value == 0xFFFF)
			{
				switch (index)
				{
					case TYPE_GENDER: return (ushort)(NUM_GENDERS - 1);
					case TYPE_FACE: return (ushort)(NUM_FACES - 1);
					case TYPE_CLOTHING: return NUM_CLOTHINGS;
					case TYPE_HAIR: return NUM_HAIRS;
					case TYPE_NOSE: return NUM_NOSES;
					case TYPE_EYES: return NUM_EYES;
					case TYPE_BEARD: return NUM_BEARDS;
					default: return 0;
				}
			}
			return value;
		}
		/// <summary>
		/// Steps an option up by one and wraps to 0 past the top. With 2 genders, 1 becomes 2,
		/// fails value &lt; 2 and returns 0. With 14 clothings, 14 becomes 15, fails value &lt;= 14
		/// and returns 0. Unknown kinds, TYPE_HALO included, return 0.
		/// </summary>
		public ushort GetNext(int index, ushort value)
		{
			value++;
			switch (index)
			{
				case TYPE_GENDER: return (ushort)(value < NUM_GENDERS ? value : 0);
				case TYPE_FACE: return (ushort)(value < NUM_FACES ? value : 0);
				case TYPE_CLOTHING: return (ushort)(value <= NUM_CLOTHINGS ? value : 0);
				case TYPE_HAIR: return (ushort)(value <= NUM_HAIRS ? value : 0);
				case TYPE_NOSE: return (ushort)(value <= NUM_NOSES ? value : 0);
				case TYPE_EYES: return (ushort)(value <= NUM_EYES ? value : 0);
				case TYPE_BEARD: return (ushort)(value <= NUM_BEARDS ? value : 0);
				default: return 0;
			}
		}


	}
}
