/*
 * The stand-in server's parties: a request to join another player's party goes to that player
 * (SmsgPartyRequest with the requester's serial; -1 closes the dialogs), who agrees or refuses; an
 * agreement puts the requester in the other's party (one made of the two when the other was alone),
 * at most four, leader first, and every member gets each member's update and then the member list
 * (SmsgPartyUpdate). The leader passes the lead or kicks a member; anyone leaves; a party of one is
 * none (the list with no members). Refusals (the other not playing beside, already asked, the party
 * full, the requester in a party) come as a line of text. An item handed to a party member moves
 * between their inventories (TradeItem). Party chat reaches the members (Members).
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
	internal static class PartyHandlers
	{
		internal const int MaxMembers = 4;

		internal static void Register(GameServer server)
		{
			server.Register(OpCodes.CMSG_PARTY_JOIN_REQUEST, JoinRequest);
			server.Register(OpCodes.CMSG_PARTY_JOIN_RESPONSE, JoinResponse);
			server.Register(OpCodes.CMSG_PARTY_LEADER, Lead);
			server.Register(OpCodes.CMSG_PARTY_KICK, Kick);
			server.Register(OpCodes.CMSG_PARTY_LEAVE, Leave);
			server.Register(OpCodes.CMSG_DUNGEON_TRADE_ITEM, TradeItem);
		}

		/// <summary>
		/// The session's party, leader first, or the session alone.
		/// </summary>
		internal static List<Session> Members(Session session) => session.Party ?? new List<Session> { session };

		/// <summary>
		/// The session playing the character of that serial, if any.
		/// </summary>
		internal static Session Playing(GameServer server, int serial) =>
			server.Sessions.FirstOrDefault(s => s.Character != null && s.Character.Serial == serial);

		/// <summary>
		/// Both stand on one tile of one dungeon map, where a party or a challenge can be asked.
		/// </summary>
		internal static bool Beside(Session one, Session other) =>
			one.Character?.Place == EGameMode.InDungeon && other.Character?.Place == EGameMode.InDungeon && one.Character.Map == other.Character.Map
			&& one.Character.X == other.Character.X && one.Character.Y == other.Character.Y;

		/// <summary>
		/// A packet of the code with one int: a serial, or -1 to close the dialogs.
		/// </summary>
		internal static void SendSerial(Session session, int code, int serial)
		{
			SendPacket packet = new SendPacket(code);
			packet._Stream.Write(serial);
			session.Send(packet);
		}

		/// <summary>
		/// A question (a party request, a challenge) to the player of the serial the packet reads, sent
		/// with the asker's serial by the code given, unless nobody answers to it beside the asker or
		/// the refusal given says why not; what the asker asked before by that code is withdrawn (the
		/// dialogs closed by a -1), and a -1 serial asks nothing. Gives the one asked.
		/// </summary>
		internal static Session Ask(Session session, PacketReader reader, int code, Func<Session, string> refusal)
		{
			int serial = reader.ReadInt();
			foreach (Session asked in session.Server.Sessions.Where(s => s.AskedBy.GetValueOrDefault(code) == session))
			{
				asked.AskedBy.Remove(code);
				SendSerial(asked, code, -1);
			}
			Session target = Playing(session.Server, serial);
			string refused = serial == -1 ? string.Empty
				: target == null || target == session || !Beside(session, target) ? "No one by that name is beside you."
				: target.AskedBy.ContainsKey(code) ? $"{target.Character.Name} is answering another."
				: refusal(target);
			Console.WriteLine($"{session}: {code} to {target?.Character.Name ?? serial.ToString()}: {refused ?? "asked"}");
			if (refused != null)
			{
				Refuse(session, code, refused);
				return null;
			}
			target.AskedBy[code] = session;
			SendSerial(target, code, session.Character.Serial);
			return target;
		}

		/// <summary>
		/// The asker's dialogs closed (a -1 by the code), with the reason, if any.
		/// </summary>
		internal static void Refuse(Session asker, int code, string reason)
		{
			SendSerial(asker, code, -1);
			if (reason.Length > 0)
			{
				ChatHandlers.Send(asker, EMessageType.System, string.Empty, reason, -1);
			}
		}

		/// <summary>
		/// Who asked the session's player by the code, if it still plays, no longer waiting.
		/// </summary>
		internal static Session Answered(Session session, int code)
		{
			session.AskedBy.Remove(code, out Session asker);
			return asker?.Character != null ? asker : null;
		}

		private static void JoinRequest(Session session, PacketReader reader)
		{
			if (session.RequireCharacter())
			{
				Ask(session, reader, OpCodes.SMSG_PARTY_REQUEST, target =>
					session.Party != null ? "You are in a party already."
					: Members(target).Count >= MaxMembers ? $"{target.Character.Name}'s party is full."
					: null);
			}
		}

		private static void JoinResponse(Session session, PacketReader reader)
		{
			if (!session.RequireCharacter())
			{
				return;
			}

			bool approve = reader.ReadBool();
			Session requester = Answered(session, OpCodes.SMSG_PARTY_REQUEST);
			if (requester == null)
			{
				return;
			}
			if (!approve || requester.Party != null || Members(session).Count >= MaxMembers)
			{
				Refuse(requester, OpCodes.SMSG_PARTY_REQUEST, $"{session.Character.Name} does not take you in.");
				return;
			}

			List<Session> party = session.Party ?? new List<Session> { session };
			party.Add(requester);
			SendParty(party);
		}

		/// <summary>
		/// Every member's update to every member (its own player's whole), then the member list.
		/// </summary>
		internal static void SendParty(List<Session> party)
		{
			SendPacket update = new SendPacket(OpCodes.SMSG_PARTY_UPDATE);
			update._Stream.Write((byte)party.Count);
			party.ForEach(m => update._Stream.Write(m.Character.Serial));
			foreach (Session member in party)
			{
				member.Party = party;
				party.ForEach(m => GalleryHandlers.SendActor(member, m.Character, m == member));
				member.Send(update);
			}
		}

		private static void SendNone(Session session)
		{
			session.Party = null;
			SendPacket none = new SendPacket(OpCodes.SMSG_PARTY_UPDATE);
			none._Stream.Write((byte)0);
			session.Send(none);
		}

		/// <summary>
		/// Takes the member out of its party: it is alone, and so is the last one left.
		/// </summary>
		internal static void Remove(Session member)
		{
			List<Session> party = member.Party;
			if (party == null)
			{
				return;
			}
			party.Remove(member);
			SendNone(member);
			if (party.Count == 1)
			{
				SendNone(party[0]);
			}
			else
			{
				SendParty(party);
			}
		}

		private static bool IsLeader(Session session) => session.Party != null && session.Party[0] == session;

		private static void Lead(Session session, PacketReader reader)
		{
			if (!session.RequireCharacter())
			{
				return;
			}

			Session member = Playing(session.Server, reader.ReadInt());
			if (IsLeader(session) && member != null && session.Party.Contains(member))
			{
				session.Party.Remove(member);
				session.Party.Insert(0, member);
				SendParty(session.Party);
			}
		}

		private static void Kick(Session session, PacketReader reader)
		{
			if (!session.RequireCharacter())
			{
				return;
			}

			Session member = Playing(session.Server, reader.ReadInt());
			if (IsLeader(session) && member != null && session.Party.Contains(member))
			{
				Remove(member);
			}
		}

		private static void Leave(Session session, PacketReader reader)
		{
			if (session.RequireCharacter())
			{
				Remove(session);
			}
		}

		/// <summary>
		/// CmsgDungeonTradeItem: the party member and the item held (in the PickedUp slot). The item goes
		/// whole into the member's first free inventory slot; an item not held is ignored, another
		/// player or a member without room is refused with a line of text.
		/// </summary>
		private static void TradeItem(Session session, PacketReader reader)
		{
			if (!session.RequireCharacter())
			{
				return;
			}

			Character character = session.Character;
			Session member = Playing(session.Server, reader.ReadInt());
			int serial = reader.ReadInt();
			Item item = serial != 0 && character.Items[(int)EItemSlot.PickedUp] == serial ? session.Server.Items.Get(serial) : null;
			int slot = member == null ? -1 : ItemHandlers.InventorySlot(member.Character, 0);
			string refused = item == null ? string.Empty
				: member == null || member == session || !Members(session).Contains(member) ? "Only a member of your party can take it."
				: slot < 0 ? $"{member.Character.Name} has no room for it."
				: null;
			Console.WriteLine($"{session}: {character.Name} hands {item?.Name ?? serial.ToString("X8")} to {member?.Character.Name ?? "nobody"}: {refused ?? "taken"}");
			if (refused != null)
			{
				if (refused.Length > 0)
				{
					ChatHandlers.Send(session, EMessageType.System, string.Empty, refused, -1);
				}
				return;
			}

			character.Items[(int)EItemSlot.PickedUp] = 0;
			member.Character.Items[slot] = serial;
			ItemHandlers.SendChange(session, character.Serial, serial, false);
			ItemHandlers.SendItems(member, new[] { item });
			ItemHandlers.SendChange(member, member.Character.Serial, serial, true, slot);
			ChatHandlers.Send(member, EMessageType.System, string.Empty, $"{character.Name} hands you the {item.Name}.", -1);
		}

		/// <summary>
		/// A closed session leaves its party and withdraws what it asked.
		/// </summary>
		internal static void Closed(Session session)
		{
			Remove(session);
			foreach (Session asked in session.Server.Sessions)
			{
				foreach (int code in asked.AskedBy.Where(a => a.Value == session).Select(a => a.Key).ToList())
				{
					asked.AskedBy.Remove(code);
					SendSerial(asked, code, -1);
				}
			}
		}
	}
}
