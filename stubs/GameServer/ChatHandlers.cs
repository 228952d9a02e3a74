/*
 * The stand-in server's tavern room and chat. Entering the tavern (the street's change of location)
 * puts the session in the room: the newcomer gets the portraits of those already there, they get
 * the newcomer's, and everyone in the room gets the room's serials (SmsgSocialAllSerials, which
 * takes a client that is not in the tavern yet into it). Leaving, for the street or by closing,
 * sends the room the serials that are left and the leaver's update (in the street, or out of the
 * world); a change of the away flag sends the room the update too. A chat line (CmsgMessage: type, recipient, text) goes,
 * in SmsgMessage's layout (type, sender, text, class colour), to those who hear it: speech and
 * emotes to the room (out of the tavern only the speaker is there), a whisper to the character of
 * that name with a copy to the sender, global chat to everyone playing, party chat to the
 * party's members (PartyHandlers), guild chat to the guild's members playing (GuildHandlers).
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
	internal static class ChatHandlers
	{
		internal static void Register(GameServer server)
		{
			server.Register(OpCodes.CMSG_MESSAGE, Message);
		}

		private static IEnumerable<Session> Playing(GameServer server) => server.Sessions.Where(s => s.Character != null);

		private static IEnumerable<Session> Room(GameServer server) => Playing(server).Where(s => s.InTavern);

		/// <summary>
		/// The session playing the character of that name, if any.
		/// </summary>
		internal static Session Playing(GameServer server, string name) =>
			Playing(server).FirstOrDefault(s => string.Equals(s.Character.Name, name, StringComparison.OrdinalIgnoreCase));

		internal static void EnterTavern(Session session)
		{
			foreach (Session other in Room(session.Server))
			{
				GalleryHandlers.SendActor(session, other.Character, false);
				GalleryHandlers.SendActor(other, session.Character, false);
			}
			session.InTavern = true;
			SendRoom(session.Server);
		}

		internal static void LeaveTavern(Session session)
		{
			if (session.InTavern)
			{
				session.InTavern = false;
				SendRoom(session.Server);
				SendToRoom(session);
			}
		}

		/// <summary>
		/// The character's update as others see it (where it is, whether it is away) to the others in
		/// the room, whose lists change by it.
		/// </summary>
		internal static void SendToRoom(Session session)
		{
			foreach (Session other in Room(session.Server).Where(s => s != session))
			{
				GalleryHandlers.SendActor(other, session.Character, false);
			}
		}

		private static void SendRoom(GameServer server)
		{
			List<Session> room = Room(server).ToList();
			SendPacket serials = new SendPacket(OpCodes.SMSG_SOCIAL_ALL_SERIALS);
			serials._Stream.Write((ushort)room.Count);
			foreach (Session s in room)
			{
				serials._Stream.Write(s.Character.Serial);
			}
			room.ForEach(s => s.Send(serials));
		}

		internal static void Send(Session session, EMessageType type, string sender, string text, sbyte classColor)
		{
			SendPacket message = new SendPacket(OpCodes.SMSG_MESSAGE);
			message._Stream.Write7BitInt((int)type);
			message._Stream.WriteAsciiPrefix(sender);
			message._Stream.WriteAsciiPrefix(text);
			message._Stream.Write(classColor);
			session.Send(message);
		}

		private static void Message(Session session, PacketReader reader)
		{
			if (!session.RequireCharacter())
			{
				return;
			}

			Character from = session.Character;
			EMessageType type = (EMessageType)reader.Read7BitInt();
			string recipient = reader.ReadAsciiPrefix();
			string text = reader.ReadAsciiPrefix();
			sbyte classColor = (sbyte)from.Class;
			Console.WriteLine($"{session}: {type} {from.Name}{(recipient.Length > 0 ? " to " + recipient : "")}: {text}");
			switch (type)
			{
				case EMessageType.Speech:
				case EMessageType.Emote:
					string line = type == EMessageType.Speech ? $"{from.Name} says, \"{text}\"" : text;
					foreach (Session s in session.InTavern ? Room(session.Server) : new[] { session })
					{
						Send(s, type, from.Name, line, classColor);
					}
					break;
				case EMessageType.Whisper:
					Session to = Playing(session.Server, recipient);
					if (to == null)
					{
						Send(session, EMessageType.System, string.Empty, $"No one named {recipient} is playing.", -1);
						break;
					}
					Send(to, EMessageType.Whisper, from.Name, text, classColor);
					Send(session, EMessageType.Whisper, string.Empty, $"to {to.Character.Name}: {text}", classColor);
					break;
				case EMessageType.Party:
				case EMessageType.Guild:
				case EMessageType.Global:
					foreach (Session s in type == EMessageType.Party ? PartyHandlers.Members(session)
						: type == EMessageType.Guild ? session.Server.Guilds.OnlineMembers(session) : Playing(session.Server))
					{
						Send(s, type, from.Name, text, classColor);
					}
					break;
				default:
					Send(session, type, from.Name, text, classColor);
					break;
			}
		}
	}
}
