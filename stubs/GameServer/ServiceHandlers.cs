/*
 * The stand-in server's windows and services, not the real game's: what a person at its console
 * makes it send to a character playing (Command), and what the client answers. Achievements: the
 * account's and the character's lists after the world enter, and a console line that unlocks or
 * advances one (its id is the CRC32 of its api name, as the client's AchievementDefinition makes
 * it). Speed runs: a console line makes a character eligible with a time, sent at once and at each
 * request. Account notes: kept per account, answered to staff (Counselor and up) after each request.
 * Context menus and prompts: the console line sends one, the answer is checked against it and
 * logged. Plain and localized messages, sounds. The client's crash reports and missing strings are
 * logged, nothing more.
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
using BELRIRA.Packets;

namespace BELRIRA.Stubs
{
	internal sealed class ServiceHandlers
	{
		internal sealed class Note
		{
			internal EAccountAction Action;
			internal string Value, Comment, AddedBy;
			internal DateTime Created, Modified;
		}

		private readonly GameServer _Server;
		private int _LastID;
		/// <summary>
		/// The menus and prompts sent and not answered yet, by session and id: the serial and, for a
		/// menu, the indexes of the items that can be chosen.
		/// </summary>
		private readonly Dictionary<(Session, int), (int Serial, int[] Choices)> _Menus = new Dictionary<(Session, int), (int, int[])>(), _Prompts = new Dictionary<(Session, int), (int, int[])>();

		internal ServiceHandlers(GameServer server)
		{
			_Server = server;
			server.Register(OpCodes.CMSG_CLIENT_STACK_TRACE, StackTrace);
			server.Register(OpCodes.CMSG_ACCOUNT_NOTE, AccountNote);
			server.Register(OpCodes.CMSG_CONTEXT_MENU_CLICK, ContextMenuClick);
			server.Register(OpCodes.CMSG_PROMPT_RESPONSE, PromptResponse);
			server.Register(OpCodes.CMSG_LOCALIZATION_MISSING, LocalizationMissing);
		}

		/// <summary>
		/// A console line for a character playing, by its name:
		///   achieve NAME APINAME [VALUE] [account]  unlocks the achievement, or with a value advances it
		///   speedrun NAME SECONDS [mp]               makes it eligible for the single (or multi) player run
		///   msg NAME TYPE TEXT...                    a plain message (EMessageType, by name or number)
		///   locmsg NAME TYPE INDEX [ARG...]          a localized message
		///   sound NAME INDEX                         a sound effect (ELegacySound)
		///   prompt NAME CAPTION [DEFAULT [MAX]]      a prompt for a string
		///   menu NAME SERIAL TITLE ITEM...           a context menu on an item (an item "!NAME" is disabled)
		/// False when the line is none of these.
		/// </summary>
		internal bool Command(string[] words)
		{
			if (words.Length < 3)
			{
				return false;
			}
			lock (_Server.Sync)
			try
			{
				Session session = _Server.Sessions.FirstOrDefault(s => string.Equals(s.Character?.Name, words[1], StringComparison.OrdinalIgnoreCase));
				if (session == null)
				{
					Console.WriteLine($"No one named {words[1]} is playing.");
					return true;
				}
				switch (words[0])
				{
					case "achieve":
						bool account = words[^1] == "account";
						Achieve(session, words[2], account, words.Length > (account ? 4 : 3) ? int.Parse(words[3]) : (int?)null);
						_Server.Records.Qualify(session.Character);
						return true;
					case "speedrun":
						SetSpeedRun(session.Character, float.Parse(words[2]), words.Length > 3 && words[3] == "mp");
						SendSpeedRun(session);
						_Server.Records.Qualify(session.Character);
						return true;
					case "msg" when words.Length > 3:
						ChatHandlers.Send(session, Enum.Parse<EMessageType>(words[2], true), string.Empty, string.Join(' ', words.Skip(3)), -1);
						return true;
					case "locmsg" when words.Length > 3:
						SendPacket localized = new SendPacket(OpCodes.SMSG_MESSAGE_LOCALIZED);
						localized._Stream.Write7BitInt((int)Enum.Parse<EMessageType>(words[2], true));
						localized._Stream.Write7BitInt(int.Parse(words[3]));
						localized._Stream.Write7BitInt(words.Length - 4);
						foreach (string arg in words.Skip(4))
						{
							localized._Stream.WriteAsciiPrefix(arg);
						}
						session.Send(localized);
						return true;
					case "sound":
						SendPacket sound = new SendPacket(OpCodes.SMSG_PLAY_SOUND);
						sound._Stream.Write7BitInt((int)Enum.Parse<ELegacySound>(words[2], true));
						session.Send(sound);
						return true;
					case "prompt":
						SendPacket prompt = new SendPacket(OpCodes.SMSG_PROMPT_SHOW);
						prompt._Stream.Write(++_LastID);
						prompt._Stream.Write(session.Character.Serial);
						prompt._Stream.WriteAsciiPrefix(words[2]);
						prompt._Stream.WriteAsciiPrefix(words.Length > 3 ? words[3] : string.Empty);
						prompt._Stream.Write7BitInt(words.Length > 4 ? int.Parse(words[4]) : 32);
						_Prompts[(session, _LastID)] = (session.Character.Serial, null);
						session.Send(prompt);
						return true;
					case "menu" when words.Length > 4:
						SendPacket menu = new SendPacket(OpCodes.SMSG_CONTEXT_MENU_SHOW);
						menu._Stream.Write(++_LastID);
						menu._Stream.Write(int.Parse(words[2]));
						menu._Stream.WriteAsciiPrefix(words[3]);
						for (int i = 4; i < words.Length; i++)
						{
							menu._Stream.Write(true);
							menu._Stream.WriteAsciiPrefix(words[i].TrimStart('!'));
							menu._Stream.Write7BitInt(i - 4);
							menu._Stream.Write(!words[i].StartsWith('!'));
						}
						menu._Stream.Write(false);
						_Menus[(session, _LastID)] = (int.Parse(words[2]), Enumerable.Range(4, words.Length - 4).Where(i => !words[i].StartsWith('!')).Select(i => i - 4).ToArray());
						session.Send(menu);
						return true;
				}
				return false;
			}
			catch (Exception x) when (x is FormatException || x is ArgumentException || x is OverflowException)
			{
				Console.WriteLine(x.Message);
				return true;
			}
		}

		/// <summary>
		/// SmsgAchievementUpdate: whether the lists are whole, then the account's (2) and the
		/// character's (3) statuses, each after a 1, and a 0.
		/// </summary>
		internal static void SendAchievements(Session session, bool complete, IEnumerable<AchievementStatus> account, IEnumerable<AchievementStatus> character)
		{
			SendPacket update = new SendPacket(OpCodes.SMSG_ACHIEVEMENT_UPDATE);
			update._Stream.Write(complete);
			foreach ((byte list, IEnumerable<AchievementStatus> statuses) in new[] { ((byte)2, account), ((byte)3, character) })
			{
				update._Stream.Write(list);
				foreach (AchievementStatus status in statuses)
				{
					update._Stream.Write((byte)1);
					status.Serialize(update._Stream);
				}
			}
			update._Stream.Write((byte)0);
			session.Send(update);
		}

		/// <summary>
		/// After the world enter: the account's and the character's whole lists.
		/// </summary>
		internal static void SendAchievements(Session session) =>
			SendAchievements(session, true, session.Account.Achievements.Values, session.Character.Achievements.Values);

		/// <summary>
		/// Unlocks the achievement of the character or its account (when played, the time the
		/// character has played), or with a value advances it to that value, and sends the change.
		/// </summary>
		internal static AchievementStatus Achieve(Session session, string apiName, bool account, int? value)
		{
			Dictionary<uint, AchievementStatus> statuses = account ? session.Account.Achievements : session.Character.Achievements;
			uint id = CRC32.ComputeChecksum(apiName);
			if (!statuses.TryGetValue(id, out AchievementStatus status))
			{
				statuses[id] = status = new AchievementStatus(account, id);
			}
			if (value != null)
			{
				status.EventValue = value.Value;
			}
			else if (!status.IsUnlocked)
			{
				status.IsUnlocked = true;
				status.UnlockTimeUtc = DateTime.UtcNow;
				status.UnlockPlayedTimeSeconds = (float)(DateTime.UtcNow - session.Character.Created).TotalSeconds;
			}
			Console.WriteLine($"{session}: {session.Character.Name} {status}.");
			SendAchievements(session, false, account ? new[] { status } : new AchievementStatus[0], account ? new AchievementStatus[0] : new[] { status });
			return status;
		}

		/// <summary>
		/// Makes the character eligible for the single or multi player run with that time, the clock
		/// running on from now.
		/// </summary>
		internal static void SetSpeedRun(Character character, float seconds, bool multiPlayer)
		{
			character.SpeedRunSP |= !multiPlayer;
			character.SpeedRunMP |= multiPlayer;
			character.SpeedRunSeconds = seconds;
			character.SpeedRunSince = DateTime.UtcNow;
			Console.WriteLine($"{character.Name}: speed run {(multiPlayer ? "multi" : "single")} player, {seconds} s.");
		}

		/// <summary>
		/// SmsgSpeedRunData: eligible alone, in a party, and when either, the time and when it was taken.
		/// </summary>
		internal static void SendSpeedRun(Session session)
		{
			Character character = session.Character;
			SendPacket data = new SendPacket(OpCodes.SMSG_SPEEDRUNDATA_RESPONSE);
			data._Stream.Write(character?.SpeedRunSP ?? false);
			data._Stream.Write(character?.SpeedRunMP ?? false);
			if (character != null && (character.SpeedRunSP || character.SpeedRunMP))
			{
				data._Stream.Write(character.SpeedRunSeconds.ConvertToUInt());
				data._Stream.Write(character.SpeedRunSince.ToBinary());
			}
			session.Send(data);
		}

		private static void StackTrace(Session session, PacketReader reader)
		{
			string file = reader.ReadAsciiPrefix(), text = reader.ReadAsciiPrefix();
			Console.WriteLine($"{session}: crash report {file}:{Environment.NewLine}{text}");
		}

		private static void LocalizationMissing(Session session, PacketReader reader)
		{
			int index = reader.Read7BitInt();
			Console.WriteLine($"{session}: localization {index}{(reader.ReadBool() ? "." + reader.Read7BitInt() : "")} is missing.");
		}

		/// <summary>
		/// CmsgAccountNote from staff: a request for a character's account notes, or an added, deleted
		/// or edited note (a note is known by its creation time); the notes as they stand go back.
		/// </summary>
		private void AccountNote(Session session, PacketReader reader)
		{
			if (!session.Require(SessionState.LoggedIn))
			{
				return;
			}
			int serial = reader.ReadInt();
			EAccountNoteRequest request = (EAccountNoteRequest)reader.ReadByte();
			Account account = _Server.Accounts.Values.FirstOrDefault(a => a.Characters.Any(c => c.Serial == serial));
			Console.WriteLine($"{session}: account notes {request} for {account?.Name ?? "nobody"}.");
			if (session.Account.AccessLevel < EAccessLevel.Counselor || account == null)
			{
				return;
			}

			DateTime now = DateTime.UtcNow;
			Note note = null;
			if (request == EAccountNoteRequest.Delete || request == EAccountNoteRequest.Edit)
			{
				long created = reader.ReadLong();
				note = account.Notes.FirstOrDefault(n => n.Created.ToBinary() == created);
			}
			switch (request)
			{
				case EAccountNoteRequest.Add:
					account.Notes.Add(new Note { Action = (EAccountAction)reader.Read7BitInt(), Value = reader.ReadAsciiPrefix(), Comment = reader.ReadAsciiPrefix(), Created = now, Modified = now, AddedBy = session.Account.Name });
					break;
				case EAccountNoteRequest.Delete when note != null:
					account.Notes.Remove(note);
					break;
				case EAccountNoteRequest.Edit when note != null:
					(note.Value, note.Comment, note.Modified) = (reader.ReadAsciiPrefix(), reader.ReadAsciiPrefix(), now);
					break;
			}

			SendPacket notes = new SendPacket(OpCodes.SMSG_ACCOUNT_NOTE);
			notes._Stream.Write(serial);
			notes._Stream.WriteAsciiPrefix(account.Name);
			notes._Stream.Write7BitInt(account.Notes.Count);
			foreach (Note n in account.Notes)
			{
				notes._Stream.Write7BitInt((int)n.Action);
				notes._Stream.WriteAsciiPrefix(n.Value);
				notes._Stream.WriteAsciiPrefix(n.Comment);
				notes._Stream.Write(n.Created.ToBinary());
				notes._Stream.Write(n.Modified.ToBinary());
				notes._Stream.WriteAsciiPrefix(n.AddedBy);
			}
			session.Send(notes);
		}

		/// <summary>
		/// CmsgContextMenuClick: the menu's id, its serial, the item chosen; logged when it answers a
		/// menu sent to this session with an item that can be chosen.
		/// </summary>
		private void ContextMenuClick(Session session, PacketReader reader)
		{
			int id = reader.ReadInt(), serial = reader.ReadInt(), index = reader.Read7BitInt();
			bool known = _Menus.Remove((session, id), out var menu) && menu.Serial == serial && menu.Choices.Contains(index);
			Console.WriteLine($"{session}: menu {id} on {serial}: {(known ? $"item {index} chosen" : $"item {index} does not answer a menu sent")}.");
		}

		/// <summary>
		/// CmsgPromptStringResponse: the prompt's id, its serial, the text entered.
		/// </summary>
		private void PromptResponse(Session session, PacketReader reader)
		{
			int id = reader.ReadInt(), serial = reader.ReadInt();
			string value = reader.ReadAsciiPrefix();
			bool known = _Prompts.Remove((session, id), out var prompt) && prompt.Serial == serial;
			Console.WriteLine($"{session}: prompt {id} on {serial}: {(known ? $"\"{value}\"" : "does not answer a prompt sent")}.");
		}
	}
}
