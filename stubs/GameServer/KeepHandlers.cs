/*
 * The stand-in server's answers where the street leads, for the character playing: the keep (its
 * attribute maxima on entering; the epithet, appearance and points the editor sends, put in and the
 * character sent anew; the bank's expansion, at a cost in gold that grows with the bank), the street
 * again (out of the tavern's room), the tavern (ChatHandlers), the exit sign back to the gallery,
 * and the client's away flag. The keep's vendor and items are ItemHandlers'. A place it has no
 * answer for yet breaks the protocol as an unknown packet does.
 */
using System;
using BELRIRA.Core.Network;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Packets;

namespace BELRIRA.Stubs
{
	internal static class KeepHandlers
	{
		/// <summary>
		/// Bank slots an expansion adds, and the gold each slot the bank has adds to its cost.
		/// </summary>
		internal const int BankExpandSlots = 5, BankSlotCost = 10;

		internal static void Register(GameServer server)
		{
			server.Register(OpCodes.CMSG_CHANGE_LOCATION, ChangeLocation);
			server.Register(OpCodes.CMSG_KEEP_UPDATE, KeepUpdate);
			server.Register(OpCodes.CMSG_BANK_EXPAND_REQUEST, BankExpand);
			server.Register(OpCodes.CMSG_AFK_UPDATE, AfkUpdate);
		}

		private static void ChangeLocation(Session session, PacketReader reader)
		{
			if (!session.RequireCharacter())
			{
				return;
			}

			Character character = session.Character;
			EGameMode place = (EGameMode)reader.ReadUShort();
			Console.WriteLine($"{session}: {character.Name} goes to {place}.");
			if (place == EGameMode.InKeep || place == EGameMode.InStreet || place == EGameMode.InTavern)
			{
				// The player's own update tells it where it now is, before the place's answer.
				character.Place = place;
				GalleryHandlers.SendActor(session, character, true);
			}
			switch (place)
			{
				case EGameMode.InKeep:
					SendPacket keep = new SendPacket(OpCodes.SMSG_KEEP_ENTER);
					keep._Stream.Write(false);
					foreach (int max in character.AttributesMax)
					{
						keep._Stream.Write7BitInt(max);
					}
					session.Send(keep);
					break;
				case EGameMode.InStreet:
					ChatHandlers.LeaveTavern(session);
					break;
				case EGameMode.InTavern:
					ChatHandlers.EnterTavern(session);
					break;
				case EGameMode.InDungeon:
				case EGameMode.InDungeonLower_ClientOnly:
					DungeonHandlers.Enter(session, place);
					break;
				case EGameMode.ExitSign:
					session.Character = null;
					session.Send(new SendPacket(OpCodes.SMSG_LOGOUT_TO_GALLERY_ACK));
					break;
				default:
					session.Kick(DisconnectReason.ProtocolError);
					break;
			}
		}

		/// <summary>
		/// The client's away flag, kept on the character (the player's public game state) and told to
		/// the tavern's room.
		/// </summary>
		private static void AfkUpdate(Session session, PacketReader reader)
		{
			if (session.RequireCharacter())
			{
				session.Character.IsAfk = reader.ReadBool();
				Console.WriteLine($"{session}: {session.Character.Name} is {(session.Character.IsAfk ? "away" : "back")}.");
				if (session.InTavern)
				{
					ChatHandlers.SendToRoom(session);
				}
			}
		}

		/// <summary>
		/// CmsgKeepUpdate: the epithet, the appearance, the attribute points put in, the spell and
		/// skill points.
		/// </summary>
		private static void KeepUpdate(Session session, PacketReader reader)
		{
			if (!session.RequireCharacter())
			{
				return;
			}

			Character character = session.Character;
			character.Epithet = reader.ReadAsciiPrefix();
			for (int i = 0; i < character.Appearance.Length; i++)
			{
				character.Appearance[i] = reader.ReadUShort();
			}
			character.Apply(reader.ReadBytes(4), GalleryHandlers.ReadPoints(reader), GalleryHandlers.ReadPoints(reader));
			GalleryHandlers.SendActor(session, character, true);
		}

		/// <summary>
		/// The next expansion's cost and the gold; an actual request first expands the bank when the
		/// gold covers it, and sends the bank item with its new slots and the character's gold.
		/// </summary>
		private static void BankExpand(Session session, PacketReader reader)
		{
			if (!session.RequireCharacter())
			{
				return;
			}

			Character character = session.Character;
			if (reader.ReadBool() && character.Gold >= character.BankSlots * BankSlotCost)
			{
				character.Gold -= character.BankSlots * BankSlotCost;
				character.BankSlots += BankExpandSlots;
				Item bank = ItemHandlers.Bank(session);
				Array.Resize(ref bank.Slots, character.BankSlots);
				ItemHandlers.SendItems(session, new[] { bank });
				GalleryHandlers.SendActor(session, character, true);
			}
			Console.WriteLine($"{session}: {character.Name}'s bank: {character.BankSlots} slots, gold {character.Gold}.");
			SendPacket answer = new SendPacket(OpCodes.SMSG_BANK_EXPAND_RESPONSE);
			answer._Stream.Write7BitInt(character.BankSlots * BankSlotCost);
			answer._Stream.Write7BitInt(character.Gold);
			session.Send(answer);
		}
	}
}
