/*
 * The stand-in server's Hall of Records: the records it keeps for each game (the client's
 * RecordDefinition) and, for each, the characters who set it, in the order they did; nothing in the
 * stand-in sets a record yet, so the lists start and stay empty. A request (CMSG_RECORDS_MSG, the
 * layouts of the client's CmsgTavernRecordsMessage) is answered in the layouts the client's
 * UiViewTavernRecords reads (SMSG_RECORDS_MSG): the index of the chosen game's records, a record's
 * id being its place there, or a page of a record's list. An unknown record gets Smsg_Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Systems.Social.Records;
using BELRIRA.Packets;

namespace BELRIRA.Stubs
{
	internal sealed class RecordHandlers
	{
		internal const int Version = 1, EntriesPerPage = 20;

		internal sealed class Entry
		{
			internal string Name;
			internal DateTime SetUtc;
			internal float Seconds;
		}

		internal readonly List<(RecordDefinition Record, List<Entry> Entries)> Records = new List<(RecordDefinition, List<Entry>)>();

		internal RecordHandlers(GameServer server)
		{
			foreach (int gameID in new[] { 1, 2 })
			{
				Records.Add((new RecordDefinition(gameID, 0, ERecordType.RecordOnly | ERecordType.SpeedRun, RecordDefinition.NoMaxCount, "Speed Run", "The fastest to finish the game."), new List<Entry>()));
				Records.Add((new RecordDefinition(gameID, 1, ERecordType.RecordOnly, RecordDefinition.NoMaxCount, "All Achievements", "The first to earn every achievement."), new List<Entry>()));
			}
			server.Register(OpCodes.CMSG_RECORDS_MSG, Message);
		}

		private void Message(Session session, PacketReader reader)
		{
			if (!session.Require(SessionState.GameSelected))
			{
				return;
			}

			var game = Records.Where(r => r.Record.GameID == session.GameID).ToList();
			var packet = new SendPacket(OpCodes.SMSG_RECORDS_MSG);
			switch ((ESocialRecordsMsgType)reader.ReadByte())
			{
				case ESocialRecordsMsgType.Cmsg_RecordIndex_Request:
					packet._Stream.Write((byte)ESocialRecordsMsgType.Smsg_RecordIndex);
					packet._Stream.Write7BitInt(Version);
					packet._Stream.Write7BitInt(game.Count);
					foreach (var record in game)
					{
						record.Record.Serialize(packet._Stream);
					}
					break;

				case ESocialRecordsMsgType.Cmsg_RecordListPage_Request:
					int id = reader.Read7BitInt(), page = reader.Read7BitInt();
					if (id < 0 || id >= game.Count)
					{
						packet._Stream.Write((byte)ESocialRecordsMsgType.Smsg_Error);
						break;
					}

					(page, _, List<Entry> shown) = BoardHandlers.Page(game[id].Entries, EntriesPerPage, page);
					packet._Stream.Write((byte)ESocialRecordsMsgType.Smsg_RecordListPage);
					packet._Stream.Write7BitInt(id);
					packet._Stream.Write7BitInt(page);
					packet._Stream.Write7BitInt(shown.Count);
					for (int i = 0; i < shown.Count; i++)
					{
						packet._Stream.Write7BitInt(page * EntriesPerPage + i + 1);
						packet._Stream.WriteAsciiPrefix(shown[i].Name);
						packet._Stream.Write(shown[i].SetUtc.ToBinary());
						if (game[id].Record.IsSpeedRun)
						{
							packet._Stream.Write(BitConverter.SingleToUInt32Bits(shown[i].Seconds));
						}
					}
					break;

				default:
					session.Kick(BELRIRA.Core.Network.DisconnectReason.ProtocolError);
					return;
			}
			session.Send(packet);
		}
	}
}
