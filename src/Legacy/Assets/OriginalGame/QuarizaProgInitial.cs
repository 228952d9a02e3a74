/*
 * Holds the starting character stats read from named byte columns of the current CSV row; each Max
 * field comes from the matching "Mod" column.
 */
namespace BELRIRA.Legacy.Assets.OriginalGame
{
	public class QuarizaProgInitial
	{
		public byte Strength;
		public byte StrengthMax;
		public byte Defense;
		public byte DefenseMax;
		public byte Agility;
		public byte AgilityMax;
		public byte Initiative;
		public byte InitiativeMax;
		public byte Dexterity;
		public byte Hits;
		public byte Mana;

		public QuarizaProgInitial(Core.IO.CsvReaderEx csv)
		{
			Strength = csv.GetByte("Str");
			StrengthMax = csv.GetByte("StrMod");
			Defense = csv.GetByte("Def");
			DefenseMax = csv.GetByte("DefMod");
			Agility = csv.GetByte("Agi");
			AgilityMax = csv.GetByte("AgiMod");
			Initiative = csv.GetByte("Ini");
			InitiativeMax = csv.GetByte("IniMod");
			Dexterity = csv.GetByte("Dex");
			Hits = csv.GetByte("HP");
			Mana = csv.GetByte("MP");
		}
	}
}
