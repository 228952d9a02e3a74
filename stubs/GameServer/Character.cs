/*
 * A character the stand-in server keeps in an account's gallery: what its creation sent (slot, name,
 * epithet, race, class, alignment, the attribute points put in, the appearance, the spell and skill
 * points), a serial of its own, and what it starts with at level 1 from its game's progression
 * tables (Progression): the attributes of its race and class, the points of the level less those put
 * in. The keep changes it (Apply). It writes itself in the layouts the client's YsPlayer reads: the
 * portrait for the gallery, the player's own sections for the world, what others on its dungeon map see.
 */
using System;
using System.Collections.Generic;
using BELRIRA.Core.IO;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Systems.Achievements;

namespace BELRIRA.Stubs
{
	internal sealed class Character
	{
		internal const ECharacterSerialization Portrait = ECharacterSerialization.Portrait;
		internal const ECharacterSerialization ToPlayer = ECharacterSerialization.Portrait | ECharacterSerialization.StatePublic
			| ECharacterSerialization.StatePrivate | ECharacterSerialization.Skills | ECharacterSerialization.GameStatePublic | ECharacterSerialization.Items;
		/// <summary>
		/// What other players out of the dungeon are sent: the portrait and the public game state (where it is).
		/// </summary>
		internal const ECharacterSerialization Seen = ECharacterSerialization.Portrait | ECharacterSerialization.GameStatePublic;

		internal readonly int Serial;
		internal readonly int GameID;
		internal readonly int Slot;
		internal readonly DateTime Created = DateTime.UtcNow;
		internal string Name;
		internal string Epithet;
		internal byte Race, Class, Alignment;
		internal byte Level = 1;
		internal readonly ushort[] Appearance = new ushort[7];
		/// <summary>
		/// Strength, defense, agility, initiative, and their maxima.
		/// </summary>
		internal readonly int[] Attributes = new int[4], AttributesMax = new int[4];
		internal int Dexterity, Health, Mana, Gold, Experience, ExpAtNextLevel;
		/// <summary>
		/// The health lost in battles (Battle), less than Health, and the mana spent on spells
		/// (DungeonHandlers), at most Mana.
		/// </summary>
		internal int HealthLost, ManaSpent;
		internal int AttributePoints, SpellPoints, SkillPoints;
		internal readonly byte[] Skills = new byte[24], Spells = new byte[24];
		internal int BankSlots = 10;
		/// <summary>
		/// The item serial in each of the player's slots (EItemSlot), 0 for an empty one (ItemHandlers).
		/// </summary>
		internal readonly int[] Items = new int[(int)EItemSlot.Count];
		internal bool IsAfk;
		/// <summary>
		/// Where it is (the street, keep, tavern or dungeon); in a dungeon (DungeonHandlers) its map,
		/// tile and facing, its status, and the automaps its client saved, by map index.
		/// </summary>
		internal EGameMode Place = EGameMode.InStreet;
		internal DungeonMap Map;
		internal byte X, Y, Facing;
		internal EDungeonStatus DungeonStatus;
		internal readonly Dictionary<int, (int Length, byte[] Deflated)> Automaps = new Dictionary<int, (int, byte[])>();
		/// <summary>
		/// The tiles it has stood on, by map index.
		/// </summary>
		internal readonly HashSet<(int Map, int X, int Y)> Visited = new HashSet<(int, int, int)>();
		internal readonly Dictionary<uint, AchievementStatus> Achievements = new Dictionary<uint, AchievementStatus>();
		internal bool SpeedRunSP, SpeedRunMP;
		internal float SpeedRunSeconds;
		internal DateTime SpeedRunSince;

		internal Character(int serial, int gameID, int slot, byte race, byte charClass)
		{
			Serial = serial;
			GameID = gameID;
			Slot = slot;
			Race = race;
			Class = charClass;
			Dictionary<string, int> initial = Progression.Initial(gameID, race, charClass), level = Progression.Level(gameID, charClass, Level);
			string[] names = { "Str", "Def", "Agi", "Ini" };
			for (int i = 0; i < names.Length; i++)
			{
				Attributes[i] = initial.GetValueOrDefault(names[i]);
				AttributesMax[i] = initial.GetValueOrDefault(names[i] + "Mod");
			}
			Dexterity = initial.GetValueOrDefault("Dex");
			Health = initial.GetValueOrDefault("HP");
			Mana = initial.GetValueOrDefault("MP");
			ExpAtNextLevel = level.GetValueOrDefault("Exp");
			AttributePoints = level.GetValueOrDefault("AbiPts");
			SpellPoints = level.GetValueOrDefault("SpPts");
			SkillPoints = level.GetValueOrDefault("SkPts");
		}

		/// <summary>
		/// Puts in the attribute, spell and skill points the client sent (creation or keep), as far as
		/// the points left go.
		/// </summary>
		internal void Apply(byte[] attributePoints, Dictionary<byte, byte> spells, Dictionary<byte, byte> skills)
		{
			for (int i = 0; i < Attributes.Length; i++)
			{
				int points = Math.Min(attributePoints[i], AttributePoints);
				Attributes[i] += points;
				AttributePoints -= points;
			}
			SpellPoints -= Put(spells, Spells, SpellPoints);
			SkillPoints -= Put(skills, Skills, SkillPoints);
		}

		private static int Put(Dictionary<byte, byte> points, byte[] levels, int left)
		{
			int spent = 0;
			foreach (KeyValuePair<byte, byte> d in points)
			{
				int put = Math.Min(d.Value, left - spent);
				if (d.Key < levels.Length && put > 0)
				{
					levels[d.Key] += (byte)put;
					spent += put;
				}
			}
			return spent;
		}

		/// <summary>
		/// A player sent whole, as a gallery slot or a post's author: the serial, the game as a ushort,
		/// the Portrait sections as a ushort, then the portrait.
		/// </summary>
		internal void WriteWithPortrait(IWriter writer)
		{
			writer.Write(Serial);
			writer.Write((ushort)GameID);
			writer.Write((ushort)Portrait);
			WritePortrait(writer);
		}

		/// <summary>
		/// GenericPlayer's portrait (name, epithet, guild title), then YsPlayer's (level, class, race,
		/// alignment, the appearance).
		/// </summary>
		internal void WritePortrait(IWriter writer)
		{
			WritePortraitNames(writer);
			WritePortraitLooks(writer);
		}

		private void WritePortraitNames(IWriter writer)
		{
			writer.WriteAsciiPrefix(Name);
			writer.WriteAsciiPrefix(Epithet);
			writer.WriteAsciiPrefix(string.Empty);
		}

		private void WritePortraitLooks(IWriter writer)
		{
			writer.Write(Level);
			writer.Write(Class);
			writer.Write(Race);
			writer.Write(Alignment);
			foreach (ushort part in Appearance)
			{
				writer.Write7BitInt(part);
			}
		}

		/// <summary>
		/// The ToPlayer sections in GenericPlayer's then YsPlayer's order: the portrait's first part,
		/// health and mana, the item slots, where it is, then the rest of the portrait, the private state and the
		/// skill and spell levels.
		/// </summary>
		internal void WritePlayer(IWriter writer)
		{
			WritePortraitNames(writer);
			WriteStatePublic(writer);
			foreach (int item in Items)
			{
				writer.Write(item);
			}
			WriteGameStatePublic(writer);
			WritePortraitLooks(writer);
			foreach (int value in Attributes)
			{
				writer.Write7BitInt(value);
			}
			writer.Write7BitInt(Dexterity);
			foreach (int value in AttributesMax)
			{
				writer.Write7BitInt(value);
			}
			writer.Write7BitInt(Gold);
			writer.Write7BitInt(Experience);
			writer.Write7BitInt(ExpAtNextLevel);
			writer.Write7BitInt(AttributePoints);
			writer.Write7BitInt(SpellPoints);
			writer.Write7BitInt(SkillPoints);
			writer.Write(Skills);
			writer.Write(Spells);
		}

		/// <summary>
		/// The Seen sections: the portrait's first part, the public game state, the rest of the portrait.
		/// </summary>
		internal void WriteSeen(IWriter writer)
		{
			WritePortraitNames(writer);
			WriteGameStatePublic(writer);
			WritePortraitLooks(writer);
		}

		/// <summary>
		/// The ToMap sections, what others on its map see: the portrait's first part, health and mana,
		/// no buffs, where it is, then the rest of the portrait.
		/// </summary>
		internal void WriteToMap(IWriter writer)
		{
			WritePortraitNames(writer);
			WriteStatePublic(writer);
			writer.Write7BitInt(0);
			WriteGameStatePublic(writer);
			WritePortraitLooks(writer);
		}

		private void WriteStatePublic(IWriter writer)
		{
			writer.Write7BitInt(Health - HealthLost);
			writer.Write7BitInt(Health);
			writer.Write7BitInt(Mana - ManaSpent);
			writer.Write7BitInt(Mana);
		}

		private void WriteGameStatePublic(IWriter writer)
		{
			writer.Write((byte)Place);
			writer.Write(IsAfk);
			writer.Write((byte)DungeonStatus);
			writer.Write((byte)0);
			writer.Write7BitInt(0);
		}
	}
}
