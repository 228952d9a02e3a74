/*
 * The stand-in server's side of the client's DevKit map viewer (CMSG_DEVKIT / SMSG_DEVKIT, the
 * layouts of the client's CmsgDevKit* and SubmodeDevKitMaps): the list of the maps it holds and a
 * map's data by path, in the legacy map layout QuarizaMap reads (version 2: magic 0xD839, version,
 * pad, flags, width, height, then per tile flags, blocking, four walls, four wall items, floor,
 * floor item and its events). It holds one map, made when it starts: a walled room of 16 by 16
 * tiles with a wall across it pierced by a door, a pit, a fountain and a few events. Only
 * developers (access level Developer) may use the DevKit; anyone else breaks the protocol.
 */
using System.Collections.Generic;
using BELRIRA.Core.IO;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.DevKit;
using BELRIRA.Packets;

namespace BELRIRA.Stubs
{
	internal sealed class DevKitHandlers
	{
		private const int Size = 16, Wall = 1, Door = 1, Floor = 1, Pit = 101, Fountain = 127;

		internal readonly SortedDictionary<string, byte[]> Maps = new SortedDictionary<string, byte[]>();

		internal DevKitHandlers(GameServer server)
		{
			Maps["maps/room.map"] = MakeRoom();
			server.Register(OpCodes.CMSG_DEVKIT, Message);
		}

		private void Message(Session session, PacketReader reader)
		{
			if (!session.Require(SessionState.LoggedIn))
			{
				return;
			}
			if (session.Account.AccessLevel < EAccessLevel.Developer)
			{
				session.Kick(BELRIRA.Core.Network.DisconnectReason.ProtocolError);
				return;
			}

			var type = (EDevKitMsgs)reader.Read7BitInt();
			var packet = new SendPacket(OpCodes.SMSG_DEVKIT);
			packet._Stream.Write7BitInt((int)type);
			if (type == EDevKitMsgs.EnumerateMaps)
			{
				foreach (string path in Maps.Keys)
				{
					packet._Stream.Write(true);
					packet._Stream.WriteAsciiPrefix(path);
				}
				packet._Stream.Write(false);
			}
			else
			{
				string path = reader.ReadAsciiPrefix();
				packet._Stream.WriteAsciiPrefix(path);
				packet._Stream.Write(Maps.TryGetValue(path, out byte[] map));
				if (map != null)
				{
					packet._Stream.Write(map);
				}
			}
			session.Send(packet);
		}

		/// <summary>
		/// The room: walls round the edge and across row 8 (a door at column 8), a pit at 4,4, a
		/// fountain at 11,11; tile events at 2,2 and 12,3, a face event on the door.
		/// </summary>
		private static byte[] MakeRoom()
		{
			var bytes = new System.IO.MemoryStream();
			var writer = new BinaryFileWriter(bytes);
			writer.Write((ushort)0xD839);
			writer.Write((ushort)2);
			writer.Write((byte)0);
			writer.Write((byte)0);
			writer.Write((byte)Size);
			writer.Write((byte)Size);
			for (int y = 0; y < Size; y++)
			{
				for (int x = 0; x < Size; x++)
				{
					bool north = y == 0 || y == 8, south = y == Size - 1 || y == 7;
					bool door = x == 8 && (y == 7 || y == 8);
					writer.Write((byte)(x == 4 && y == 4 ? 1 : 0));
					writer.Write((byte)((north && !door ? 1 : 0) | (x == Size - 1 ? 2 : 0) | (south && !door ? 4 : 0) | (x == 0 ? 8 : 0)));
					writer.Write((byte)(north ? Wall : 0));
					writer.Write((byte)(x == Size - 1 ? Wall : 0));
					writer.Write((byte)(south ? Wall : 0));
					writer.Write((byte)(x == 0 ? Wall : 0));
					writer.Write((byte)(door && y == 8 ? Door : 0));
					writer.Write((byte)0);
					writer.Write((byte)(door && y == 7 ? Door : 0));
					writer.Write((byte)0);
					writer.Write((byte)(x == 4 && y == 4 ? Pit : Floor));
					writer.Write((byte)(x == 11 && y == 11 ? Fountain : 0));

					var events = new List<(byte Type, byte Value)>();
					if ((x == 2 && y == 2) || (x == 12 && y == 3))
						events.Add((0x00, (byte)(x + y)));
					if (door && y == 7)
						events.Add((0x12, 7));
					writer.Write7BitInt(events.Count);
					foreach (var (eventType, value) in events)
					{
						writer.Write(eventType);
						writer.Write(value);
					}
				}
			}
			return bytes.ToArray();
		}
	}
}
