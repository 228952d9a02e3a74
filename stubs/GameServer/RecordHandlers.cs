/*
 * The stand-in server's Hall of Records: the records it keeps for each game (the client's
 * RecordDefinition) and, for each, the characters who set it: the speed run, fastest first, and the
 * first to unlock the game's last achievement (the record names it by its ApiID, the CRC32 of its
 * API name, as AchievementDefinition makes it), in the order they did, up to the record's size. The
 * console sets them (Program): "achieve NAME APINAME" unlocks an achievement for the character
 * playing (SMSG_ACHIEVEMENT_UPDATE, in AchievementStatus's layout), "speedrun NAME SECONDS" has it
 * finish a speed run in that time (SMSG_SPEEDRUNDATA_RESPONSE); each then enters the records whose
 * rule it meets. A request (CMSG_RECORDS_MSG, the layouts of the client's CmsgTavernRecordsMessage)
 * is answered in the layouts the client's UiViewTavernRecords reads (SMSG_RECORDS_MSG): the index of
 * the chosen game's records, a record's id being its place there, or a page of a record's list. An
 * unknown record gets Smsg_Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELRIRA.Core.Extensions;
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
		/// <summary>
		/// The ApiIDs of the achievements each character has unlocked.
		/// </summary>
		internal readonly Dictionary<Character, HashSet<uint>> Unlocked = new Dictionary<Character, HashSet<uint>>();

		private readonly GameServer _Server;

		internal RecordHandlers(GameServer server)
		{
			_Server = server;
			foreach ((int gameID, string last) in new[] { (1, "YS_E_K_L"), (2, "TW_WINNER") })
			{
				Records.Add((new RecordDefinition(gameID, 0, ERecordType.RecordOnly | ERecordType.SpeedRun, RecordDefinition.NoMaxCount, "Speed Run", "The fastest to finish the game."), new List<Entry>()));
				Records.Add((new RecordDefinition(gameID, 1, ERecordType.RecordOnly, FirstToFinish, "The Last Achievement", "The first to earn the game's last achievement.", CRC32.ComputeChecksum(last)), new List<Entry>()));
			}
			server.Register(OpCodes.CMSG_RECORDS_MSG, Message);
		}

		/// <summary>
		/// The console's achievement: unlocked for the character playing, told to it, and the records
		/// whose achievements it then has all of take it in. Returns what to print.
		/// </summary>
		internal string Achieve(string name, string apiName)
		{
			lock (_Server.Sync)
			{
				Session session = ChatHandlers.Playing(_Server, name);
				if (session == null)
				{
					return $"{name} is not playing.";
				}

				Character character = session.Character;
				uint id = CRC32.ComputeChecksum(apiName);
				if (!Unlocked.TryGetValue(character, out HashSet<uint> unlocked))
				{
					Unlocked[character] = unlocked = new HashSet<uint>();
				}
				unlocked.Add(id);
				AchievementStatus status = new AchievementStatus(false, id)
				{
					IsUnlocked = true, UnlockTimeUtc = DateTime.UtcNow, UnlockPlayedTimeSeconds = (float)(DateTime.UtcNow - character.Created).TotalSeconds
				};
				SendPacket update = new SendPacket(OpCodes.SMSG_ACHIEVEMENT_UPDATE);
				update._Stream.Write(false);
				update._Stream.Write((byte)3);
				update._Stream.Write((byte)1);
				status.Serialize(update._Stream);
				update._Stream.Write((byte)0);
				session.Send(update);

				foreach (var record in Records.Where(r => r.Record.GameID == character.GameID && !r.Record.IsSpeedRun && r.Record.AchievementApiID.Length > 0 && r.Record.AchievementApiID.All(unlocked.Contains)))
				{
					Enter(record.Record, record.Entries, character.Name, 0);
				}
				return $"{character.Name} unlocks {apiName} ({id}).";
			}
		}

		/// <summary>
		/// The console's speed run: the character playing finished its game in that many seconds; it is
		/// told (eligible, single player, with that time) and its game's speed run records take it in.
		/// </summary>
		internal string SpeedRun(string name, float seconds)
		{
			lock (_Server.Sync)
			{
				Session session = ChatHandlers.Playing(_Server, name);
				if (session == null)
				{
					return $"{name} is not playing.";
				}

				Character character = session.Character;
				SendPacket data = new SendPacket(OpCodes.SMSG_SPEEDRUNDATA_RESPONSE);
				data._Stream.Write(true);
				data._Stream.Write(false);
				data._Stream.Write(seconds.ConvertToUInt());
				data._Stream.Write(DateTime.UtcNow.ToBinary());
				session.Send(data);

				foreach (var record in Records.Where(r => r.Record.GameID == character.GameID && r.Record.IsSpeedRun))
				{
					Enter(record.Record, record.Entries, character.Name, seconds);
				}
				return $"{character.Name} finishes a speed run in {seconds} s.";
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
