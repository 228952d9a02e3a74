/*
 * The stand-in server's Hall of Records: the records it keeps for each game (the client's
 * RecordDefinition) and, for each, the characters who set it: the speed run, fastest first, and the
 * first to unlock the game's last achievement (the record names it by its ApiID, the CRC32 of its
 * API name, as AchievementDefinition makes it), in the order they did, up to the record's size. The
 * console sets them: after its "achieve" and "speedrun" lines (ServiceHandlers) the character enters
 * the records whose rule it meets (Qualify). A request (CMSG_RECORDS_MSG, the layouts of the
 * client's CmsgTavernRecordsMessage) is answered in the layouts the client's UiViewTavernRecords reads (SMSG_RECORDS_MSG): the index of
 * the chosen game's records, a record's id being its place there, or a page of a record's list. An
 * unknown record gets Smsg_Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Systems.Achievements;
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

		/// <summary>
		/// The first that many to unlock a game's last achievement are kept.
		/// </summary>
		internal const int FirstToFinish = 10;

		internal readonly List<(RecordDefinition Record, List<Entry> Entries)> Records = new List<(RecordDefinition, List<Entry>)>();
		internal RecordHandlers(GameServer server)
		{
			foreach ((int gameID, string last) in new[] { (1, "YS_E_K_L"), (2, "TW_WINNER") })
			{
				Records.Add((new RecordDefinition(gameID, 0, ERecordType.RecordOnly | ERecordType.SpeedRun, RecordDefinition.NoMaxCount, "Speed Run", "The fastest to finish the game."), new List<Entry>()));
				Records.Add((new RecordDefinition(gameID, 1, ERecordType.RecordOnly, FirstToFinish, "The Last Achievement", "The first to earn the game's last achievement.", CRC32.ComputeChecksum(last)), new List<Entry>()));
			}
			server.Register(OpCodes.CMSG_RECORDS_MSG, Message);
		}

		/// <summary>
		/// After the console's achievement or speed run (ServiceHandlers): the character enters its
		/// game's speed run records when it is eligible, with its time, and the records whose
		/// achievements it has all unlocked.
		/// </summary>
		internal void Qualify(Character character)
		{
			foreach (var (record, entries) in Records.Where(r => r.Record.GameID == character.GameID))
			{
				if (record.IsSpeedRun ? character.SpeedRunSP || character.SpeedRunMP
					: record.AchievementApiID.Length > 0 && record.AchievementApiID.All(id => character.Achievements.TryGetValue(id, out AchievementStatus status) && status.IsUnlocked))
				{
					Enter(record, entries, character.Name, character.SpeedRunSeconds);
				}
			}
		}

		/// <summary>
		/// Puts the character in the record once: a speed run keeps its best time, fastest first, and
		/// drops those past the record's size; another record takes it while it has room.
		/// </summary>
		private static void Enter(RecordDefinition record, List<Entry> entries, string name, float seconds)
		{
			Entry entry = entries.FirstOrDefault(e => e.Name == name);
			if (entry != null && (!record.IsSpeedRun || entry.Seconds <= seconds))
			{
				return;
			}
			if (entry == null && !record.IsSpeedRun && entries.Count >= record.MaxRecordCount)
			{
				return;
			}

			entries.Remove(entry);
			entries.Add(new Entry { Name = name, SetUtc = DateTime.UtcNow, Seconds = seconds });
			if (record.IsSpeedRun)
			{
				entries.Sort((a, b) => a.Seconds.CompareTo(b.Seconds));
				entries.RemoveRange(Math.Min(entries.Count, record.MaxRecordCount), Math.Max(0, entries.Count - record.MaxRecordCount));
			}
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
