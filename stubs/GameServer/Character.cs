/*
 * A character the stand-in server keeps in an account's gallery: what its creation sent (slot, name,
 * epithet, race, class, alignment, the attribute points put in, the appearance, the spell and skill
 * points), a serial of its own, and the level it starts at. It writes itself in the layout the
 * client's YsPlayer reads for its portrait.
 */
using System;
using System.Collections.Generic;
using BELRIRA.Core.IO;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Stubs
{
	internal sealed class Character
	{
		internal const ECharacterSerialization Portrait = ECharacterSerialization.Portrait;

		internal readonly int Serial;
		internal readonly int GameID;
		internal readonly int Slot;
		internal string Name;
		internal string Epithet;
		internal byte Race, Class, Alignment;
		internal byte Level = 1;
		internal readonly DateTime Created = DateTime.UtcNow;
		internal readonly byte[] AttributePoints = new byte[4];
		internal readonly ushort[] Appearance = new ushort[7];
		internal readonly Dictionary<byte, byte> Spells = new Dictionary<byte, byte>();
		internal readonly Dictionary<byte, byte> Skills = new Dictionary<byte, byte>();

		internal Character(int serial, int gameID, int slot)
		{
			Serial = serial;
			GameID = gameID;
			Slot = slot;
		}

		/// <summary>
		/// GenericPlayer's portrait (name, epithet, guild title), then YsPlayer's (level, class, race,
		/// alignment, the appearance).
		/// </summary>
		internal void WritePortrait(IWriter writer)
		{
			writer.WriteAsciiPrefix(Name);
			writer.WriteAsciiPrefix(Epithet);
			writer.WriteAsciiPrefix(string.Empty);
			writer.Write(Level);
			writer.Write(Class);
			writer.Write(Race);
			writer.Write(Alignment);
			foreach (ushort part in Appearance)
			{
				writer.Write7BitInt(part);
			}
		}
	}
}
