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
		/// Both play the same game beside each other, where a party or a challenge can be asked.
		/// </summary>
		internal static bool Beside(Session one, Session other) =>
			one.Character != null && other.Character != null && one.Character.GameID == other.Character.GameID;

		internal static void Tell(Session session, string text)
		{
			SendPacket message = new SendPacket(OpCodes.SMSG_MESSAGE);
			message._Stream.Write7BitInt((int)EMessageType.System);
			message._Stream.WriteAsciiPrefix(string.Empty);
			message._Stream.WriteAsciiPrefix(text);
			message._Stream.Write((sbyte)-1);
			session.Send(message);
		}

		/// <summary>
		/// A packet of the code with one int: a serial, or -1 to close the dialogs.
		/// </summary>
		internal static void SendSerial(Session session, int code, int serial)
		{
			SendPacket packet = new SendPacket(code);
			packet._Stream.Write(serial);
			session.Send(packet);
		}

		private static void JoinRequest(Session session, PacketReader reader)
		{
			if (!session.RequireCharacter())
			{
				return;
			}

			int serial = reader.ReadInt();
			foreach (Session asked in session.Server.Sessions.Where(s => s.PartyRequester == session))
			{
				asked.PartyRequester = null;
				SendSerial(asked, OpCodes.SMSG_PARTY_REQUEST, -1);
			}
			if (serial == -1)
			{
				SendSerial(session, OpCodes.SMSG_PARTY_REQUEST, -1);
				return;
			}

			Session target = Playing(session.Server, serial);
			string refusal = target == null || target == session || !Beside(session, target) ? "No one by that name is beside you."
				: session.Party != null ? "You are in a party already."
				: target.PartyRequester != null ? $"{target.Character.Name} is answering another request."
				: Members(target).Count >= MaxMembers ? $"{target.Character.Name}'s party is full."
				: null;
			Console.WriteLine($"{session}: asks {target?.Character.Name ?? serial.ToString()} for a party: {refusal ?? "asked"}");
			if (refusal != null)
			{
				SendSerial(session, OpCodes.SMSG_PARTY_REQUEST, -1);
				Tell(session, refusal);
				return;
			}
			target.PartyRequester = session;
			SendSerial(target, OpCodes.SMSG_PARTY_REQUEST, session.Character.Serial);
		}

		private static void JoinResponse(Session session, PacketReader reader)
		{
			if (!session.RequireCharacter())
			{
				return;
			}

			bool approve = reader.ReadBool();
			Session requester = session.PartyRequester;
			session.PartyRequester = null;
			if (requester?.Character == null)
			{
				return;
			}
			if (!approve || requester.Party != null || Members(session).Count >= MaxMembers)
			{
				SendSerial(requester, OpCodes.SMSG_PARTY_REQUEST, -1);
				Tell(requester, $"{session.Character.Name} does not take you in.");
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
		/// A closed session leaves its party and drops the requests and challenges it asked.
		/// </summary>
		internal static void Closed(Session session)
		{
			Remove(session);
			foreach (Session asked in session.Server.Sessions.Where(s => s.PartyRequester == session || s.Challenger == session))
			{
				int code = asked.PartyRequester == session ? OpCodes.SMSG_PARTY_REQUEST : OpCodes.SMSG_DUNGEON_CHALLENGE;
				asked.PartyRequester = asked.PartyRequester == session ? null : asked.PartyRequester;
				asked.Challenger = asked.Challenger == session ? null : asked.Challenger;
				SendSerial(asked, code, -1);
			}
		}
	}
}
