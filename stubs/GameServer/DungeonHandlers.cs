/*
 * The stand-in server's dungeon, a plain one: no game rules beyond what lets the client's code run.
 * Either entrance of the street (the change of location to InDungeon or InDungeonLower_ClientOnly)
 * puts the character on the start tile of that entrance's map (DungeonMap), facing north: its own
 * update, the map with everyone on it, the automap its client saved there last, the automap's update.
 * Those already on the map see it come and go. A move (an absolute direction) of a party's leader, or
 * of one alone, out of battle, that stays on the map and crosses no blocking wall takes the whole
 * party, and goes to everyone on the map, with the map's changes in view (the loot lying on its tile)
 * and the automap's update; anything else is denied. A turn goes the same way, and a floating text
 * tells when it faces an open way to a tile the character has not stood on. The exit tile asks each
 * member's client for its automap and sends it back to the street, the loot tile opens the loot window
 * (the character's status blocked until the client says it closed it), the tiles beside the secret
 * passage show it on the automap, the encounter tile starts a battle (CombatHandlers). Death (Death,
 * from the fights) leaves the same way, healed. A skill or spell (its index, the skill bit, the
 * target) is refused as a message when the character has no points in it, its mana does not cover the
 * spell's cost (the Mana column of the game's spells.csv at that level) or the target is not the
 * caster or in its party; else it costs the mana, heals the heal spell's target, shows the secrets to
 * the secret-finding skills and spell, and tells the caster, with the caster's and the target's
 * updates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using BELRIRA.Core.Network;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Packets;

namespace BELRIRA.Stubs
{
	internal static class DungeonHandlers
	{
		/// <summary>
		/// The floor thing the loot tile shows in the point of view, and the health a level of the heal spell gives back.
		/// </summary>
		private const byte LootThing = 1;
		private const int HealPerLevel = 10;

		internal static void Register(GameServer server)
		{
			server.Register(OpCodes.CMSG_DUNGEON_MOVE_REQ, Move);
			server.Register(OpCodes.CMSG_DUNGEON_CHG_FACE_REQ, Face);
			server.Register(OpCodes.CMSG_DUNGEON_USE_SKILL, UseSkill);
			server.Register(OpCodes.CMSG_DUNGEON_STATUS_CHANGED, StatusChanged);
			server.Register(OpCodes.CMSG_DUNGEON_AUTOMAP_DATA, AutomapData);
		}

		/// <summary>
		/// The others playing on the character's map.
		/// </summary>
		internal static IEnumerable<Session> OnMap(Session session) =>
			session.Server.Sessions.Where(s => s != session && s.Character?.Place == EGameMode.InDungeon && s.Character.Map == session.Character.Map);

		internal static void Enter(Session session, EGameMode entrance)
		{
			Character character = session.Character;
			DungeonMap map = DungeonMap.Maps[entrance == EGameMode.InDungeon ? 0 : 1];
			(character.Place, character.Map, character.X, character.Y, character.Facing) = (EGameMode.InDungeon, map, map.StartX, map.StartY, DungeonMap.North);
			GalleryHandlers.SendActor(session, character, true);

			SendPacket packet = new SendPacket(OpCodes.SMSG_DUNGEON_MAP);
			packet._Stream.Write7BitInt(map.Index);
			packet._Stream.Write7BitInt(DungeonMap.Size);
			packet._Stream.Write7BitInt(DungeonMap.Size);
			packet._Stream.Write7BitInt(map.Deflated.Length);
			packet._Stream.Write(map.Deflated);
			packet._Stream.Write((byte)1);
			WritePosition(packet, character);
			foreach (Session other in OnMap(session))
			{
				GalleryHandlers.SendActor(session, other.Character, false);
				GalleryHandlers.SendActor(other, character, false);
				other.Send(Position(OpCodes.SMSG_DUNGEON_MOVE, character));
				packet._Stream.Write((byte)1);
				WritePosition(packet, other.Character);
			}
			packet._Stream.Write((byte)0);
			session.Send(packet);

			if (character.Automaps.TryGetValue(map.Index, out (int Length, byte[] Deflated) automap))
			{
				SendPacket saved = new SendPacket(OpCodes.SMSG_DUNGEON_AUTOMAP_DATA);
				saved._Stream.Write(map.Index);
				saved._Stream.Write7BitInt(automap.Deflated.Length);
				saved._Stream.Write7BitInt(automap.Length);
				saved._Stream.Write(automap.Deflated);
				session.Send(saved);
			}
			SendView(session);
		}

		/// <summary>
		/// Death in a fight: back to the street as the exit tile sends one, with health and mana restored.
		/// </summary>
		internal static void Death(Session session)
		{
			(session.Character.HealthLost, session.Character.ManaSpent) = (0, 0);
			Leave(session, OpCodes.SMSG_DUNGEON_DEATH);
		}

		/// <summary>
		/// Asks the client for the map's automap, tells it why it leaves, and puts the character in the street.
		/// </summary>
		private static void Leave(Session session, int why)
		{
			Character character = session.Character;
			SendPacket request = new SendPacket(OpCodes.SMSG_DUNGEON_AUTOMAP_DATA_REQ);
			request._Stream.Write(character.Map.Index);
			session.Send(request);
			session.Send(new SendPacket(why));
			Closed(session);
			GalleryHandlers.SendActor(session, character, true);
		}

		/// <summary>
		/// Takes the character off its map (leaving, or its connection closed) into the street, and
		/// tells the others on the map.
		/// </summary>
		internal static void Closed(Session session)
		{
			Character character = session.Character;
			if (character?.Place != EGameMode.InDungeon)
			{
				return;
			}
			SendPacket remove = new SendPacket(OpCodes.SMSG_DUNGEON_REMOVE_ENTITY);
			remove._Stream.Write(character.Serial);
			foreach (Session other in OnMap(session))
			{
				other.Send(remove);
			}
			(character.Place, character.Map, character.DungeonStatus) = (EGameMode.InStreet, null, EDungeonStatus.Ready);
		}

		private static bool InDungeon(Session session)
		{
			if (session.RequireCharacter() && session.Character.Place == EGameMode.InDungeon)
			{
				return true;
			}
			session.Kick(DisconnectReason.ProtocolError);
			return false;
		}

		private static void Move(Session session, PacketReader reader)
		{
			byte direction = reader.ReadByte();
			if (!InDungeon(session))
			{
				return;
			}

			Character character = session.Character;
			DungeonMap map = character.Map;
			List<Session> party = PartyHandlers.Members(session);
			bool moves = party[0] == session && session.Battle == null && map.CanMove(character.X, character.Y, direction);
			Console.WriteLine($"{session}: {character.Name} at ({character.X}, {character.Y}) moves {direction}{(moves ? "" : ": denied")}.");
			if (!moves)
			{
				SendPacket deny = new SendPacket(OpCodes.SMSG_DUNGEON_MOVE_DENY);
				deny._Stream.Write((ushort)0);
				session.Send(deny);
				return;
			}

			(int x, int y) = DungeonMap.Next(character.X, character.Y, direction);
			foreach (Session member in party)
			{
				(member.Character.X, member.Character.Y) = ((byte)x, (byte)y);
				SendView(member);
			}
			switch (map.EventAt(x, y))
			{
				case TileEvent.Exit:
					party.ForEach(member => Leave(member, OpCodes.SMSG_DUNGEON_EXIT));
					break;
				case TileEvent.Loot:
					character.DungeonStatus = EDungeonStatus.BlockedLootWindowOpen;
					GalleryHandlers.SendActor(session, character, true);
					SendPacket loot = new SendPacket(OpCodes.SMSG_DUNGEON_SHOW_LOOT);
					loot._Stream.Write((byte)ELootType.Dungeon);
					session.Send(loot);
					break;
				case TileEvent.Secret:
					SendSecrets(session, AutomapSecret.Hidden);
					break;
				case TileEvent.Encounter:
					CombatHandlers.Encounter(session);
					break;
			}
		}

		private static void Face(Session session, PacketReader reader)
		{
			byte direction = reader.ReadByte();
			if (!InDungeon(session))
			{
				return;
			}

			Character character = session.Character;
			character.Facing = (byte)(direction % 4);
			SendView(session);
			(int x, int y) = DungeonMap.Next(character.X, character.Y, character.Facing);
			if (character.Map.CanMove(character.X, character.Y, character.Facing) && !character.Visited.Contains((character.Map.Index, x, y)))
			{
				SendFloatingText(session, character, EBattleTextColor.StatusNeutral, "Unexplored");
			}
		}

		/// <summary>
		/// The character's tile and facing to everyone on the map, then to its client the map's changes
		/// in view (none but the loot on its tile, as a thing on the floor) and the automap's update.
		/// </summary>
		private static void SendView(Session session)
		{
			Character character = session.Character;
			character.Visited.Add((character.Map.Index, character.X, character.Y));
			SendPacket move = Position(OpCodes.SMSG_DUNGEON_MOVE, character);
			session.Send(move);
			foreach (Session other in OnMap(session))
			{
				other.Send(move);
			}

			SendPacket diff = new SendPacket(OpCodes.SMSG_DUNGEON_MAP_DIFF);
			diff._Stream.Write((ushort)0);
			diff._Stream.Write((ushort)0);
			diff._Stream.Write((ushort)1);
			diff._Stream.Write(character.Map.Loot.X);
			diff._Stream.Write(character.Map.Loot.Y);
			diff._Stream.Write((byte)4);
			diff._Stream.Write(LootThing);
			session.Send(diff);

			SendPacket automap = new SendPacket(OpCodes.SMSG_DUNGEON_AUTOMAP_UPDATE);
			automap._Stream.Write((byte)1);
			session.Send(automap);
		}

		private static SendPacket Position(int code, Character character)
		{
			SendPacket packet = new SendPacket(code);
			WritePosition(packet, character);
			return packet;
		}

		/// <summary>
		/// SerialWithPosition's layout: the serial, the tile and the facing.
		/// </summary>
		private static void WritePosition(SendPacket packet, Character character)
		{
			packet._Stream.Write(character.Serial);
			packet._Stream.Write(character.X);
			packet._Stream.Write(character.Y);
			packet._Stream.Write(character.Facing);
		}

		private enum AutomapSecret : ushort
		{
			Tracks = 1,
			Hidden = 2
		}

		private static void SendSecrets(Session session, AutomapSecret type)
		{
			var secrets = session.Character.Map.Secrets;
			SendPacket packet = new SendPacket(OpCodes.SMSG_DUNGEON_SHOW_SECRETS);
			packet._Stream.Write((ushort)type);
			packet._Stream.Write((ushort)secrets.Length);
			foreach ((byte x, byte y) in secrets)
			{
				packet._Stream.Write(x);
				packet._Stream.Write(y);
			}
			packet._Stream.Write(session.Character.Serial);
			session.Send(packet);
		}

		private static void SendFloatingText(Session session, Character on, EBattleTextColor colour, string text)
		{
			SendPacket packet = new SendPacket(OpCodes.SMSG_DUNGEON_EXPLORE_FLOATING_TEXT);
			packet._Stream.Write(on.Serial);
			packet._Stream.Write((byte)colour);
			packet._Stream.WriteAsciiPrefix(text);
			session.Send(packet);
		}

		/// <summary>
		/// CmsgDungeonStatusChanged: the loot window closed; the character's status as the client says.
		/// </summary>
		private static void StatusChanged(Session session, PacketReader reader)
		{
			if (InDungeon(session))
			{
				session.Character.DungeonStatus = (EDungeonStatus)reader.ReadByte();
				GalleryHandlers.SendActor(session, session.Character, true);
			}
		}

		/// <summary>
		/// CmsgDungeonAutomapData: each map's automap as the client deflated it, kept by map index
		/// wherever the character is (it comes after the exit, and after the disconnect).
		/// </summary>
		private static void AutomapData(Session session, PacketReader reader)
		{
			if (!session.RequireCharacter())
			{
				return;
			}
			while (reader.ReadBool())
			{
				int index = reader.ReadInt();
				int length = reader.Read7BitInt();
				if (length > 0)
				{
					byte[] deflated = reader.ReadBytes(reader.Read7BitInt());
					session.Character.Automaps[index] = (length, deflated);
					using DeflateStream floors = new DeflateStream(new MemoryStream(deflated), CompressionMode.Decompress);
					byte[] seen = new byte[DungeonMap.Size * DungeonMap.Size];
					floors.ReadExactly(seen);
					Console.WriteLine($"{session}: {session.Character.Name}'s automap of map {index} kept, {seen.Count(b => b != byte.MaxValue)} tiles seen.");
				}
			}
		}

		/// <summary>
		/// CmsgDungeonUseSkill: the index and, in bit 8, a skill rather than a spell; the target's serial, -1 for none.
		/// </summary>
		private static void UseSkill(Session session, PacketReader reader)
		{
			ushort flags = reader.ReadUShort();
			int target = reader.ReadInt();
			if (!InDungeon(session))
			{
				return;
			}

			Character caster = session.Character;
			int index = flags & 0xFF;
			bool isSpell = (flags & 0x100) == 0;
			byte[] levels = isSpell ? caster.Spells : caster.Skills;
			int level = index < levels.Length ? levels[index] : 0;
			Session to = target == -1 ? session : PartyHandlers.Members(session).FirstOrDefault(s => s.Character.Serial == target);
			int mana = isSpell && level > 0 ? Progression.Spell(caster.GameID, index, level - 1).GetValueOrDefault("Mana") : 0;
			string refusal = level == 0 ? "You know nothing of that."
				: to == null ? "Your target is not in your party."
				: caster.Mana - caster.ManaSpent < mana ? "You have not enough mana for that."
				: null;
			string what = $"{(isSpell ? "spell" : "skill")} {index}";
			Console.WriteLine($"{session}: {caster.Name} uses {what} on {target}{(refusal == null ? "" : ": refused")}.");
			if (refusal != null)
			{
				ChatHandlers.Send(session, EMessageType.Flavor, string.Empty, refusal, -1);
				return;
			}

			caster.ManaSpent += mana;
			Character character = to.Character;
			if (isSpell && index == TwIndexes.SPELL_HEAL)
			{
				int healed = Math.Min(character.HealthLost, HealPerLevel * level);
				character.HealthLost -= healed;
				SendFloatingText(to, character, EBattleTextColor.Heal, $"+{healed}");
			}
			else if (isSpell ? index == TwIndexes.SPELL_TRUE_SEEING : index == TwIndexes.SKILL_DETECT || index == TwIndexes.SKILL_READ_TRACKS)
			{
				SendSecrets(session, !isSpell && index == TwIndexes.SKILL_READ_TRACKS ? AutomapSecret.Tracks : AutomapSecret.Hidden);
			}
			ChatHandlers.Send(session, EMessageType.Flavor, string.Empty, $"{caster.Name} uses {what} on {character.Name}.", -1);
			GalleryHandlers.SendActor(session, caster, true);
			if (to != session)
			{
				GalleryHandlers.SendActor(to, character, true);
			}
		}
	}
}
