/*
 * Builds one monster stat block from the current CSV row: named columns fill the ushort stats,
 * three attack entries come from columns w0 to w2, and ten spell pairs are interleaved into a
 * 20-byte array. The reader is never advanced here, so moving between rows is up to the caller.
 */
namespace BELRIRA.Legacy.Assets.OriginalGame
{
	public class QuarizaMonsterLevel
	{
		public struct MonsterAttack
		{
			public readonly byte ID;
			public readonly byte Special;
			public readonly sbyte ToHit;
			public readonly sbyte DmgMod;

			/// <summary>
			/// Attack i reads columns w{i}, w{i}hit, w{i}dmg and w{i}spa; the hit and damage bytes
			/// become signed values through GetSByteFromByte.
			/// </summary>
			internal MonsterAttack(Core.IO.CsvReaderEx csv, int index)
			{
				ID = csv.GetByte($"w{index}");
				ToHit = csv.GetSByteFromByte($"w{index}hit");
				DmgMod = csv.GetSByteFromByte($"w{index}dmg");
				Special = csv.GetByte($"w{index}spa");
			}
		}

		public ushort Typ;
		public ushort Lvl;
		public ushort Ini;
		public ushort ExtraAttacks;
		public ushort Str;
		public ushort Def;
		public ushort Dex;
		public ushort HP;
		public ushort DmgReduction;
		public ushort MagicAttackSave;
		public ushort FleeThreshold;
		public MonsterAttack[] Attacks = new MonsterAttack[3];
		public byte[] SpellData = new byte[20];
		public QuarizaMonsterLevel(Core.IO.CsvReaderEx csv)
		{
			Typ = csv.GetUshort("Typ");
			Lvl = csv.GetUshort("Lvl");
			Ini = csv.GetUshort("Ini");
			ExtraAttacks = csv.GetUshort("AtkCnt");
			Str = csv.GetUshort("Str");
			Def = csv.GetUshort("Def");
			Dex = csv.GetUshort("Dex");
			HP = csv.GetUshort("HP");
			DmgReduction = csv.GetUshort("DmgRed");
			MagicAttackSave = csv.GetUshort("MAtkSav");
			FleeThreshold = csv.GetUshort("FleeAt");
			for (int i = 0; i < 3; ++i)
				Attacks[i] = new MonsterAttack(csv, i);
			// Pairs are stored side by side, so sp3 lands at SpellData[6] and sl3 at SpellData[7].
			for (int i = 0; i < 10; ++i)
			{
				SpellData[i * 2] = csv.GetByte($"sp{i}");
				SpellData[i * 2 + 1] = csv.GetByte($"sl{i}");
			}
		}
	}
}
