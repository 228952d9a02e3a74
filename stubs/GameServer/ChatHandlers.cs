/*
 * The stand-in server's tavern room and chat. Entering the tavern (the street's change of location)
 * puts the session in the room: the newcomer gets the portraits of those already there, they get
 * the newcomer's, and everyone in the room gets the room's serials (SmsgSocialAllSerials, which
 * takes a client that is not in the tavern yet into it). Leaving, for the street or by closing,
 * sends the room the serials that are left. A chat line (CmsgMessage: type, recipient, text) goes,
 * in SmsgMessage's layout (type, sender, text, class colour), to those who hear it: speech and
 * emotes to the room (out of the tavern only the speaker is there), a whisper to the character of
 * that name with a copy to the sender, global chat to everyone playing, party chat to the
 * party's members (PartyHandlers). The stand-in keeps no guilds, so their lines reach only the sender.
 * The room hears when one of it goes away or comes back (SendAway).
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
			}
		}

		/// <summary>
		/// The character's public game state (in the tavern, away or not) to the others in the room,
		/// whose player lists hide those away.
		/// </summary>
		internal static void SendAway(Session session)
		{
			if (!session.InTavern)
			{
				return;
			}
			SendPacket update = new SendPacket(OpCodes.SMSG_ACTOR_UPDATE);
			update._Stream.Write((byte)1);
			update._Stream.Write(session.Character.Serial);
			update._Stream.Write7BitInt(session.Character.GameID);
			update._Stream.Write7BitInt((int)ECharacterSerialization.GameStatePublic);
			update._Stream.Write((byte)EGameMode.InTavern);
			update._Stream.Write(session.Character.IsAfk);
			update._Stream.Write((byte)0);
			update._Stream.Write((byte)0);
			update._Stream.Write7BitInt(0);
			update._Stream.Write((byte)0);
			foreach (Session other in Room(session.Server).Where(s => s != session))
			{
				other.Send(update);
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
					Session to = Playing(session.Server).FirstOrDefault(s => string.Equals(s.Character.Name, recipient, StringComparison.OrdinalIgnoreCase));
					if (to == null)
					{
						Send(session, EMessageType.System, string.Empty, $"No one named {recipient} is playing.", -1);
						break;
					}
					Send(to, EMessageType.Whisper, from.Name, text, classColor);
					Send(session, EMessageType.Whisper, string.Empty, $"to {to.Character.Name}: {text}", classColor);
					break;
				case EMessageType.Party:
					foreach (Session s in PartyHandlers.Members(session))
					{
						Send(s, type, from.Name, text, classColor);
					}
					break;
				case EMessageType.Global:
					foreach (Session s in Playing(session.Server))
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
