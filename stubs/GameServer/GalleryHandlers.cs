/*
 * The stand-in server's answers in the character gallery of the game the session chose: the gallery
 * list (the account's characters of that game by slot), the creation of a character from what the
 * client sent (refused when the slot is taken or out of range, or the name is another character's),
 * its deletion (refused when the account holds no such character; done, the list anew), the choice
 * of one to play (the world enter, with the character sent to its player and the achievements), and the account's data
 * for the account page. The stand-in counts
 * an account's and a character's time played from their creation. Each reads the packet in the
 * layout of the client's Cmsg class of the same name and answers in that of the Smsg class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Packets;

namespace BELRIRA.Stubs
{
	internal static class GalleryHandlers
	{
		/// <summary>
		/// The slots of an account's gallery in each game.
		/// </summary>
		internal const int SlotCount = 6;

		internal static void Register(GameServer server)
		{
			server.Register(OpCodes.CMSG_GALLERY_LIST, List);
			server.Register(OpCodes.CMSG_GALLERY_CREATE_CHARACTER, Create);
			server.Register(OpCodes.CMSG_GALLERY_DELETE_CHARCTER, Delete);
			server.Register(OpCodes.CMSG_GALLERY_CHOOSE_CHAR, Choose);
			server.Register(OpCodes.CMSG_ACCOUNT_DATA_REQUEST, AccountData);
			server.Register(OpCodes.CMSG_SPEEDRUNDATA_REQUEST, SpeedRunData);
		}

		private static Character InSlot(Session session, int slot) =>
			session.Account.Characters.FirstOrDefault(c => c.GameID == session.GameID && c.Slot == slot);

		private static Character Owned(Session session, int serial) =>
			session.Account.Characters.FirstOrDefault(c => c.GameID == session.GameID && c.Serial == serial);

		private static void List(Session session, PacketReader reader)
		{
			if (session.Require(SessionState.GameSelected))
			{
				SendList(session);
			}
		}

		/// <summary>
		/// The game, the slots with no name kept for any, then each slot's character (its serial, game
		/// and portrait) or -1 for an empty one.
		/// </summary>
		internal static void SendList(Session session)
		{
			SendPacket list = new SendPacket(OpCodes.SMSG_GALLERY_LIST_ACK);
			list._Stream.Write7BitInt(session.GameID);
			list._Stream.Write7BitInt(SlotCount);
			for (int i = 0; i < SlotCount; i++)
			{
				list._Stream.WriteAsciiPrefix(string.Empty);
			}
			list._Stream.Write7BitInt(SlotCount);
			for (int i = 0; i < SlotCount; i++)
			{
				Character character = InSlot(session, i);
				if (character == null)
				{
					list._Stream.Write(-1);
				}
				else
				{
					character.WriteWithPortrait(list._Stream);
				}
			}
			session.Send(list);
		}

		private static void Create(Session session, PacketReader reader)
		{
			if (!session.Require(SessionState.GameSelected))
			{
				return;
			}

			int slot = reader.ReadUShort();
			string name = reader.ReadAsciiPrefix();
			string epithet = reader.ReadAsciiPrefix();
			byte race = reader.ReadByte(), charClass = reader.ReadByte(), alignment = reader.ReadByte();
			byte[] attributePoints = reader.ReadBytes(4);
			ushort[] appearance = new ushort[7];
			for (int i = 0; i < appearance.Length; i++)
			{
				appearance[i] = (ushort)reader.Read7BitInt();
			}

			GameServer server = session.Server;
			CreateCharResponse response;
			if (slot >= SlotCount)
			{
				response = CreateCharResponse.BadData;
			}
			else if (InSlot(session, slot) != null)
			{
				response = CreateCharResponse.SlotOccuped;
			}
			else if (server.Accounts.Values.SelectMany(a => a.Characters).Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)))
			{
				response = CreateCharResponse.NameUniqueRequirement;
			}
			else
			{
				Character character = new Character(++server.LastSerial, session.GameID, slot, race, charClass)
				{
					Name = name, Epithet = epithet, Alignment = alignment
				};
				appearance.CopyTo(character.Appearance, 0);
				character.Apply(attributePoints, ReadPoints(reader), ReadPoints(reader));
				ItemHandlers.Outfit(server, character);
				session.Account.Characters.Add(character);
				response = CreateCharResponse.Success;
			}
			Console.WriteLine($"{session}: create {name} in slot {slot}: {response}.");

			SendPacket ack = new SendPacket(OpCodes.SMSG_GALLERY_CREATE_CHARACTER_ACK);
			ack._Stream.Write((ushort)response);
			session.Send(ack);
		}

		/// <summary>
		/// The points put in each spell or skill: a count, then the index and points of each.
		/// </summary>
		internal static Dictionary<byte, byte> ReadPoints(PacketReader reader)
		{
			var points = new Dictionary<byte, byte>();
			for (int count = reader.ReadUShort(); count > 0; count--)
			{
				points[reader.ReadByte()] = reader.ReadByte();
			}
			return points;
		}

		private static void Delete(Session session, PacketReader reader)
		{
			if (!session.Require(SessionState.GameSelected))
			{
				return;
			}

			Character character = Owned(session, reader.ReadInt());
			Console.WriteLine($"{session}: delete {character?.Name ?? "nobody"}.");
			if (character == null)
			{
				SendPacket ack = new SendPacket(OpCodes.SMSG_GALLERY_DELETE_CHARACTER_ACK);
				ack._Stream.Write((ushort)DeleteCharFailReason.DoesNotExist);
				session.Send(ack);
				return;
			}

			session.Account.Characters.Remove(character);
			SendList(session);
		}

		private static void Choose(Session session, PacketReader reader)
		{
			if (!session.Require(SessionState.GameSelected))
			{
				return;
			}

			Character character = Owned(session, reader.ReadInt());
			Console.WriteLine($"{session}: plays {character?.Name ?? "nobody"}.");
			if (character == null)
			{
				// Nothing to play: the gallery as it stands.
				SendList(session);
				return;
			}

			session.Character = character;
			character.Place = EGameMode.InStreet;
			DateTime now = DateTime.UtcNow;
			SendPacket ack = new SendPacket(OpCodes.SMSG_GALLERY_CHOOSE_CHAR_ACK);
			ack._Stream.Write(character.Serial);
			ack._Stream.Write((ushort)character.GameID);
			ack._Stream.Write((int)(now - session.Account.Created).TotalSeconds);
			ack._Stream.Write(now.ToBinary());
			ack._Stream.Write((float)(now - character.Created).TotalSeconds);
			session.Send(ack);
			SendActor(session, character, true);
			ServiceHandlers.SendAchievements(session);
			session.Server.Guilds.SendData(character);
		}

		/// <summary>
		/// A character to a client in the entity update's layout: a 1, the serial, the game and the
		/// sections (ToPlayer to its own player; to others ToMap while it is in a dungeon, else
		/// Seen), then a 0 ending the list.
		/// </summary>
		internal static void SendActor(Session session, Character character, bool toPlayer)
		{
			bool toMap = !toPlayer && character.Place == EGameMode.InDungeon;
			SendPacket update = new SendPacket(OpCodes.SMSG_ACTOR_UPDATE);
			update._Stream.Write((byte)1);
			update._Stream.Write(character.Serial);
			update._Stream.Write7BitInt(character.GameID);
			update._Stream.Write7BitInt((int)(toPlayer ? Character.ToPlayer : toMap ? ECharacterSerialization.ToMap : Character.Seen));
			if (toPlayer)
			{
				character.WritePlayer(update._Stream);
			}
			else if (toMap)
			{
				character.WriteToMap(update._Stream);
			}
			else
			{
				character.WriteSeen(update._Stream);
			}
			update._Stream.Write((byte)0);
			session.Send(update);
		}

		private static void AccountData(Session session, PacketReader reader)
		{
			if (!session.Require(SessionState.LoggedIn))
			{
				return;
			}

			Account account = session.Account;
			TimeSpan played = DateTime.UtcNow - account.Created;
			SendPacket data = new SendPacket(OpCodes.SMSG_ACCOUNT_DATA_RESPONSE);
			session.Encryption.Seal(data._Stream, account.Name);
			session.Encryption.Seal(data._Stream, account.Email);
			data._Stream.Write(account.OptInNewsletter);
			data._Stream.Write(account.OptInTesting);
			data._Stream.Write7BitInt(played.Days);
			data._Stream.Write7BitInt(played.Hours);
			data._Stream.Write7BitInt(played.Minutes);
			data._Stream.WriteAsciiPrefix(string.Empty);
			session.Send(data);
		}

		/// <summary>
		/// The speed runs the character playing is eligible for (ServiceHandlers).
		/// </summary>
		private static void SpeedRunData(Session session, PacketReader reader)
		{
			if (session.Require(SessionState.GameSelected))
			{
				ServiceHandlers.SendSpeedRun(session);
			}
		}
	}
}
