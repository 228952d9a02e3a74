/*
 * The stand-in server's items, in memory. Each item has a serial of its own (items count from
 * 0x40000000, where the client's Serial.IsItem starts) and is made from a row of its game's item
 * table, the resource folder's common/data/medievalands-itemdata - ys-item.csv (tw-item.csv for
 * game 2) in the columns the client's QuarizaItemInfo reads, or is a container (a character's bank,
 * the vendor's wares) with a name and slots. It keeps its charges, its stack and a container's slots
 * (serials, 0 for an empty one), and writes itself in the layout GenericItem and YsItem read. Per
 * game one selling container holds one of each row with a price: the keep's vendor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELRIRA.Core.IO;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Icons;

namespace BELRIRA.Stubs
{
	internal sealed class Item
	{
		/// <summary>
		/// An item's use of a spell or skill when it has none.
		/// </summary>
		private const int NoUse = 0xFF;

		internal readonly int Serial;
		internal readonly int GameID;
		internal readonly int TemplateIndex;
		internal readonly string Name;
		internal int Charges, StackCurrent = 1;
		/// <summary>
		/// A container's slots (item serials, 0 for empty); null for any other item.
		/// </summary>
		internal int[] Slots;

		private readonly Dictionary<string, string> _Row;

		internal Item(int serial, int gameID, int templateIndex, Dictionary<string, string> row)
		{
			Serial = serial;
			GameID = gameID;
			TemplateIndex = templateIndex;
			_Row = row;
			Name = row.GetValueOrDefault("Name", string.Empty);
			Charges = MaxCharges;
		}

		internal Item(int serial, int gameID, string name, int slotCount) : this(serial, gameID, 0, new Dictionary<string, string> { ["Name"] = name })
		{
			Slots = new int[slotCount];
		}

		private int Number(string column) => int.TryParse(_Row.GetValueOrDefault(column), out int value) ? value : 0;

		internal int BuyAt => Number("BuyAt");
		internal int SellAt => Number("SellAt");
		internal int MaxCharges => Number("Charges");
		internal EItemType ItemType => (EItemType)Number("Type");
		/// <summary>
		/// The classes barred from using it, a bit each (EFlags), as YsItem.CommonCanUse reads ClassesAllowed.
		/// </summary>
		internal int ClassesBarred => Number("Guilds");

		/// <summary>
		/// What the vendor pays: the sell price, less for charges used, as GenericItem.SaleValue reckons it.
		/// </summary>
		internal int SaleValue => (int)(SellAt * (MaxCharges == 0 ? 1f : (float)Charges / MaxCharges));

		/// <summary>
		/// GenericItem's static part (options 1), its dynamic part (options 2), then YsItem's static part.
		/// </summary>
		internal void Write(IWriter writer, EItemSerialization options)
		{
			if (options.HasFlag(EItemSerialization.ToPlayerStatic))
			{
				writer.WriteAsciiPrefix(Name);
				writer.Write7BitInt(TemplateIndex);
				writer.Write7BitInt((int)EItemQuality.Normal);
				string iconFile = _Row.GetValueOrDefault("IconFile");
				writer.Write7BitInt(string.IsNullOrEmpty(iconFile) ? MedievaIconFile.FileDefault : MedievaIconFile.GetEnumFromShortPath(iconFile));
				writer.Write7BitInt(Number("Icon"));
				writer.Write7BitInt(Enum.TryParse(_Row.GetValueOrDefault("Sound"), out ELegacySound sound) ? (int)sound : 0);
				writer.Write7BitInt(BuyAt);
				writer.Write7BitInt(SellAt);
				writer.Write(Number("CanUseWhenDead") == 1);
				writer.Write(Number("CanTrade") == 1);
				writer.Write7BitInt(Number("Hue"));
				writer.WriteAsciiPrefix(_Row.GetValueOrDefault("AltUseText", string.Empty));
				writer.Write7BitInt(MaxCharges);
				writer.Write7BitInt(1);
				writer.Write7BitInt(0);
				writer.Write7BitInt(0);
				writer.Write7BitInt(0);
				writer.Write7BitInt(Slots?.Length ?? 0);
			}
			if (options.HasFlag(EItemSerialization.ToPlayerDynamic))
			{
				writer.Write7BitInt(Charges);
				writer.Write7BitInt(StackCurrent);
			}
			if (options.HasFlag(EItemSerialization.ToPlayerStatic))
			{
				writer.Write7BitInt((int)ItemType);
				writer.Write7BitInt(ClassesBarred);
				foreach (string column in new[] { "Flags", "StrMod", "DefMod", "AgiMod", "IniMod", "DexMod", "DmgRed" })
				{
					writer.Write7BitInt(Number(column));
				}
				foreach (string column in new[] { "Spell", "SpellLvl", "Skill", "SkillLvl" })
				{
					writer.Write7BitInt(_Row.ContainsKey(column) ? Number(column) : NoUse);
				}
				writer.Write7BitInt(Number("InfoMsg"));
				// Magical armor, the damage and healing mods, threat, resists, regeneration, mana per kill and magic find: none.
				for (int i = 0; i < 15; i++)
				{
					writer.Write7BitInt(0);
				}
			}
		}
	}

	/// <summary>
	/// Every item by serial, the next serial, and each game's vendor.
	/// </summary>
	internal sealed class ItemStore
	{
		private static readonly Dictionary<int, Dictionary<string, string>[]> _Tables = new Dictionary<int, Dictionary<string, string>[]>();

		private readonly Dictionary<int, Item> _Items = new Dictionary<int, Item>();
		private readonly Dictionary<int, Item> _Vendors = new Dictionary<int, Item>();
		private int _LastSerial = 0x3FFFFFFF;

		/// <summary>
		/// The rows of a game's item table.
		/// </summary>
		private static Dictionary<string, string>[] Table(int gameID)
		{
			lock (_Tables)
			{
				if (!_Tables.TryGetValue(gameID, out Dictionary<string, string>[] rows))
				{
					_Tables[gameID] = rows = Progression.Table($"common/data/medievalands-itemdata - {(gameID == 2 ? "tw" : "ys")}-item.csv");
				}
				return rows;
			}
		}

		internal Item Get(int serial) => _Items.GetValueOrDefault(serial);

		private Item Add(Item item) => _Items[item.Serial] = item;

		/// <summary>
		/// A new item of the row of the game's item table.
		/// </summary>
		internal Item Create(int gameID, int templateIndex) => Add(new Item(++_LastSerial, gameID, templateIndex, Table(gameID)[templateIndex]));

		internal Item CreateContainer(int gameID, string name, int slotCount) => Add(new Item(++_LastSerial, gameID, name, slotCount));

		internal void Delete(Item item) => _Items.Remove(item.Serial);

		/// <summary>
		/// The game's selling container: one of each row of its item table that has a price.
		/// </summary>
		internal Item Vendor(int gameID)
		{
			if (!_Vendors.TryGetValue(gameID, out Item vendor))
			{
				Dictionary<string, string>[] table = Table(gameID);
				int[] wares = Enumerable.Range(0, table.Length).Where(i => int.TryParse(table[i].GetValueOrDefault("BuyAt"), out int price) && price > 0).ToArray();
				_Vendors[gameID] = vendor = CreateContainer(gameID, "Wares", wares.Length);
				for (int i = 0; i < wares.Length; i++)
				{
					vendor.Slots[i] = Create(gameID, wares[i]).Serial;
				}
			}
			return vendor;
		}
	}
}
