/*
 * The stand-in server's guilds, kept in memory for the server's life: each guild's name, initials,
 * description, message of the day, state (Active at once: the client's LegacyConfig says guilds need
 * no approval), whether it takes requests to join, its ranks (title, permissions; the highest is the
 * leader's, with every permission), its members with their ranks and the requests to join it; per
 * character its pending request and pending invitation. A guild message (CMSG_GUILD_MSG, the layouts
 * of the client's CmsgTavernGuildMessage) is answered in the layouts the client's
 * LegacyClientGuildCache reads (SMSG_GUILD_MSG): the create response, the guild's data to each
 * character it concerns, its updates (info and ranks, a member added (then its online status),
 * removed or ranked anew) to the online members, the census, the requests to those who may approve
 * them. What is refused gets Smsg_Cancel with the LocIdx message why. The client sends no
 * invitation: the console's "ginvite FROM TO" (Program) sends one (SMSG_GUILD_INVITE), answered by
 * CMSG_GUILD_INVITE_RESPONSE.
 * The level the client names for creating a guild is not asked: stand-in characters stay at level 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELRIRA.Core.IO;
using BELRIRA.Core.Network;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Localization;
using BELRIRA.Packets;

namespace BELRIRA.Stubs
{
	internal sealed class GuildHandlers
	{
		private sealed class Rank
		{
			internal int ID;
			internal string Title;
			internal EGuildPermission Permissions;
		}

		private sealed class Guild
		{
			internal int ID;
			internal string Name, Initials, Description, Motd = string.Empty;
			internal bool AllowRequests = true;
			internal readonly List<Rank> Ranks = new List<Rank>
			{
				new Rank { ID = 0, Title = "Member" },
				new Rank { ID = 1, Title = "Officer", Permissions = EGuildPermission.Invite | EGuildPermission.Kick | EGuildPermission.Promote | EGuildPermission.ApproveRequests },
				new Rank { ID = 2, Title = "Leader", Permissions = EGuildPermission.All },
			};
			internal readonly Dictionary<Character, int> Members = new Dictionary<Character, int>();
			internal readonly List<Character> Requests = new List<Character>();

			internal Rank RankOf(Character character) => Ranks.First(r => r.ID == Members[character]);

			internal Character Member(int serial) => Members.Keys.FirstOrDefault(c => c.Serial == serial);
		}

		private readonly GameServer _Server;
		private readonly List<Guild> _Guilds = new List<Guild>();
		private readonly Dictionary<Character, Guild> _Requested = new Dictionary<Character, Guild>(), _Invited = new Dictionary<Character, Guild>();
		private int _LastID;

		internal GuildHandlers(GameServer server)
		{
			_Server = server;
			server.Register(OpCodes.CMSG_GUILD_MSG, Message);
			server.Register(OpCodes.CMSG_GUILD_INVITE_RESPONSE, InvitationResponse);
		}

		private Guild Of(Character character) => _Guilds.FirstOrDefault(g => g.Members.ContainsKey(character));

		private Session Online(Character character) => _Server.Sessions.FirstOrDefault(s => s.Character == character);

		/// <summary>
		/// The sessions of the character's guild's members playing now; just the character's own when
		/// it has no guild (guild chat).
		/// </summary>
		internal IEnumerable<Session> OnlineMembers(Session session)
		{
			Guild guild = Of(session.Character);
			return guild == null ? new[] { session } : guild.Members.Keys.Select(Online).Where(s => s != null).ToList();
		}

		private static SendPacket Packet(EGuildMsgType type)
		{
			SendPacket packet = new SendPacket(OpCodes.SMSG_GUILD_MSG);
			packet._Stream.Write((byte)type);
			return packet;
		}

		private static void WriteLocalized(IWriter writer, int message, string[] args)
		{
			writer.Write7BitInt(message);
			writer.Write7BitInt(args.Length);
			foreach (string arg in args)
			{
				writer.WriteAsciiPrefix(arg);
			}
		}

		private void Cancel(Character character, bool fail, int message, params string[] args)
		{
			SendPacket cancel = Packet(EGuildMsgType.Smsg_Cancel);
			cancel._Stream.Write(fail);
			WriteLocalized(cancel._Stream, message, args);
			Online(character)?.Send(cancel);
		}

		/// <summary>
		/// The guild's info (name, initials, state, description, message of the day, requests allowed)
		/// and its ranks (id, title, not a prefix, permissions).
		/// </summary>
		private static void WriteInfo(IWriter writer, Guild guild)
		{
			writer.Write(true);
			writer.WriteAsciiPrefix(guild.Name);
			writer.WriteAsciiPrefix(guild.Initials);
			writer.Write((byte)EGuildState.Active);
			writer.WriteAsciiPrefix(guild.Description);
			writer.WriteAsciiPrefix(guild.Motd);
			writer.Write(guild.AllowRequests);
			writer.Write(true);
			writer.Write7BitInt(guild.Ranks.Count);
			foreach (Rank rank in guild.Ranks)
			{
				writer.Write7BitInt(rank.ID);
				writer.WriteAsciiPrefix(rank.Title);
				writer.Write(false);
				writer.Write7BitInt((int)rank.Permissions);
			}
		}

		/// <summary>
		/// A member: serial, name, the roster's description, chat colour, online (or when last seen:
		/// the stand-in keeps no such time, so now), rank.
		/// </summary>
		private void WriteMember(IWriter writer, Guild guild, Character member)
		{
			writer.Write(member.Serial);
			writer.WriteAsciiPrefix(member.Name);
			writer.WriteAsciiPrefix($"Lvl {member.Level} {(ECharacterRace)member.Race} {(ECharacterClass)member.Class}");
			writer.Write((ushort)member.Class);
			WriteOnline(writer, member);
			writer.Write7BitInt(guild.Members[member]);
		}

		private void WriteOnline(IWriter writer, Character member)
		{
			bool online = Online(member) != null;
			writer.Write(online);
			if (!online)
			{
				writer.Write(DateTime.UtcNow.ToBinary());
			}
		}

		/// <summary>
		/// The character's guild data, if it is playing: its guild whole, or none and whether it has a
		/// request open; then the guild's requests when its rank may approve them.
		/// </summary>
		internal void SendData(Character character)
		{
			Guild guild = Of(character);
			SendPacket data = Packet(EGuildMsgType.Smsg_GuildData);
			data._Stream.Write(guild != null);
			if (guild == null)
			{
				data._Stream.Write(_Requested.ContainsKey(character));
			}
			else
			{
				WriteInfo(data._Stream, guild);
				data._Stream.Write7BitInt(guild.Members.Count);
				foreach (Character member in guild.Members.Keys)
				{
					WriteMember(data._Stream, guild, member);
				}
			}
			Online(character)?.Send(data);
			if (guild != null && guild.RankOf(character).Permissions.HasFlag(EGuildPermission.ApproveRequests))
			{
				SendRequests(guild, character);
			}
		}

		private void SendRequests(Guild guild, Character to)
		{
			SendPacket list = Packet(EGuildMsgType.Smsg_GuildRequestsList);
			list._Stream.Write7BitInt(guild.Requests.Count);
			foreach (Character requester in guild.Requests)
			{
				list._Stream.Write(requester.Serial);
				list._Stream.WriteAsciiPrefix(requester.Name);
			}
			Online(to)?.Send(list);
		}

		private void SendRequests(Guild guild)
		{
			foreach (Character member in guild.Members.Keys.Where(m => guild.RankOf(m).Permissions.HasFlag(EGuildPermission.ApproveRequests)))
			{
				SendRequests(guild, member);
			}
		}

		/// <summary>
		/// An update of the given type to the guild's online members but one (a newcomer, who gets the
		/// data whole).
		/// </summary>
		private void Update(Guild guild, EGuildUpdateType type, Action<IWriter> write, Character except = null)
		{
			SendPacket update = Packet(EGuildMsgType.Smsg_GuildDataUpdate);
			update._Stream.Write((byte)type);
			write(update._Stream);
			foreach (Character member in guild.Members.Keys.Where(m => m != except))
			{
				Online(member)?.Send(update);
			}
		}

		private void Join(Guild guild, Character character)
		{
			RemoveRequest(character);
			guild.Members[character] = guild.Ranks.Min(r => r.ID);
			Update(guild, EGuildUpdateType.MemberAdd, w => WriteMember(w, guild, character), character);
			// Then its online status, as for a member who comes online: the client's roster redraws on that update.
			Update(guild, EGuildUpdateType.MemberOnlineStatus, w => { w.Write(character.Serial); WriteOnline(w, character); }, character);
			SendData(character);
		}

		private void Remove(Guild guild, Character character)
		{
			guild.Members.Remove(character);
			if (guild.Members.Count == 0)
			{
				_Guilds.Remove(guild);
				guild.Requests.ForEach(r => _Requested.Remove(r));
				return;
			}
			Update(guild, EGuildUpdateType.MemberRemove, w => w.Write(character.Serial));
			int leader = guild.Ranks.Max(r => r.ID);
			if (!guild.Members.ContainsValue(leader))
			{
				// The leader left: the highest ranked member leads.
				Character next = guild.Members.OrderByDescending(m => m.Value).First().Key;
				SetRank(guild, next, leader);
			}
		}

		private void SetRank(Guild guild, Character member, int rank)
		{
			guild.Members[member] = rank;
			Update(guild, EGuildUpdateType.MemberRank, w => { w.Write(member.Serial); w.Write7BitInt(rank); });
			SendRequests(guild);
		}

		private void RemoveRequest(Character character)
		{
			if (_Requested.Remove(character, out Guild guild))
			{
				guild.Requests.Remove(character);
				SendRequests(guild);
			}
		}

		private void Message(Session session, PacketReader reader)
		{
			if (!session.RequireCharacter())
			{
				return;
			}

			Character character = session.Character;
			Guild guild = Of(character);
			EGuildMsgType type = (EGuildMsgType)reader.ReadByte();
			Console.WriteLine($"{session}: guild {type} from {character.Name}.");
			switch (type)
			{
				case EGuildMsgType.Cmsg_Create_Request:
					Create(character, guild, reader.ReadAsciiPrefix(), reader.ReadAsciiPrefix(), reader.ReadAsciiPrefix());
					break;
				case EGuildMsgType.Cmsg_Census_Request:
					Census(session, reader.ReadBool());
					break;
				case EGuildMsgType.Cmsg_Action_RequestJoin:
					RequestJoin(character, guild, reader.ReadInt());
					break;
				case EGuildMsgType.Cmsg_Action_Quit:
					if (guild == null)
					{
						Cancel(character, true, LocIdx.GuildDontHaveOne);
						break;
					}
					Remove(guild, character);
					SendData(character);
					break;
				case EGuildMsgType.Cmsg_GuildDataUpdate:
					string description = reader.ReadAsciiPrefix(), motd = reader.ReadAsciiPrefix();
					if (May(character, guild, EGuildPermission.SetInfo, LocIdx.GuildCantManageGuildInformation))
					{
						(guild.Description, guild.Motd) = (description, motd);
						Update(guild, EGuildUpdateType.Data, w => WriteInfo(w, guild));
					}
					break;
				case EGuildMsgType.Cmsg_Action_Manage:
					Manage(character, guild, reader);
					break;
				case EGuildMsgType.Cmsg_Action_Promote:
				case EGuildMsgType.Cmsg_Action_Demote:
				case EGuildMsgType.Cmsg_Action_Kick:
					MemberAction(character, guild, type, reader.ReadInt());
					break;
				case EGuildMsgType.Cmsg_Action_ApproveRequest:
				case EGuildMsgType.Cmsg_Action_DenyRequest:
					int serial = reader.ReadInt();
					Character requester = guild?.Requests.FirstOrDefault(r => r.Serial == serial);
					if (!May(character, guild, EGuildPermission.ApproveRequests, LocIdx.GuildCantApproveReqs) || requester == null)
					{
						break;
					}
					RemoveRequest(requester);
					if (type == EGuildMsgType.Cmsg_Action_ApproveRequest)
					{
						Join(guild, requester);
						Cancel(requester, false, LocIdx.GuildReqApproved, guild.Name);
					}
					else
					{
						SendData(requester);
						Cancel(requester, false, LocIdx.GuildReqDenied, guild.Name);
					}
					break;
				default:
					session.Kick(DisconnectReason.ProtocolError);
					break;
			}
		}

		/// <summary>
		/// True when the character has a guild and its rank the permission; otherwise it is told why not.
		/// </summary>
		private bool May(Character character, Guild guild, EGuildPermission permission, int refusal)
		{
			if (guild == null)
			{
				Cancel(character, true, LocIdx.GuildDontHaveOne);
				return false;
			}
			if (!guild.RankOf(character).Permissions.HasFlag(permission))
			{
				Cancel(character, true, refusal);
				return false;
			}
			return true;
		}

		private void Create(Character character, Guild guild, string name, string initials, string description)
		{
			int refusal = guild != null ? LocIdx.GuildCantCreateAnother
				: _Guilds.Any(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase)) ? LocIdx.GuildNameTaken
				: _Guilds.Any(g => string.Equals(g.Initials, initials, StringComparison.OrdinalIgnoreCase)) ? LocIdx.GuildInitsTaken
				: 0;
			SendPacket response = Packet(EGuildMsgType.Smsg_Create_Response);
			response._Stream.Write(refusal == 0);
			if (refusal != 0)
			{
				WriteLocalized(response._Stream, refusal, new[] { name });
				Online(character)?.Send(response);
				return;
			}

			guild = new Guild { ID = ++_LastID, Name = name, Initials = initials, Description = description };
			_Guilds.Add(guild);
			RemoveRequest(character);
			guild.Members[character] = guild.Ranks.Max(r => r.ID);
			Online(character)?.Send(response);
			SendData(character);
		}

		/// <summary>
		/// Every guild, or only those with a member playing now: id, name, initials, description, the
		/// member count and whether it takes requests.
		/// </summary>
		private void Census(Session session, bool inactive)
		{
			List<Guild> shown = _Guilds.Where(g => inactive || g.Members.Keys.Any(m => Online(m) != null)).ToList();
			SendPacket census = Packet(EGuildMsgType.Smsg_Census_Request_Response);
			census._Stream.Write(inactive);
			census._Stream.Write(shown.Count);
			foreach (Guild guild in shown)
			{
				census._Stream.Write7BitInt(guild.ID);
				census._Stream.WriteAsciiPrefix(guild.Name);
				census._Stream.WriteAsciiPrefix(guild.Initials);
				census._Stream.WriteAsciiPrefix(guild.Description);
				census._Stream.Write7BitInt(guild.Members.Count);
				census._Stream.Write(guild.AllowRequests);
			}
			session.Send(census);
		}

		/// <summary>
		/// A request to join the guild of that id, or (0) the open request cancelled.
		/// </summary>
		private void RequestJoin(Character character, Guild guild, int guildID)
		{
			Guild wanted = _Guilds.FirstOrDefault(g => g.ID == guildID);
			if (guildID != 0 && guild != null)
			{
				Cancel(character, true, LocIdx.GuildCantJoinAnother);
				return;
			}
			if (guildID != 0 && (wanted == null || !wanted.AllowRequests))
			{
				Cancel(character, true, LocIdx.GuildCantJoinThatOne);
				return;
			}
			RemoveRequest(character);
			if (wanted != null)
			{
				_Requested[character] = wanted;
				wanted.Requests.Add(character);
				SendRequests(wanted);
			}
			SendData(character);
		}

		private void Manage(Character character, Guild guild, PacketReader reader)
		{
			EGuildManageMsgType type = (EGuildManageMsgType)reader.ReadByte();
			bool allow = false;
			int id = 0;
			string title = null;
			EGuildPermission permissions = EGuildPermission.None;
			if (type == EGuildManageMsgType.AllowRequestToJoin)
			{
				allow = reader.ReadBool();
			}
			else
			{
				id = reader.Read7BitInt();
				title = reader.ReadAsciiPrefix();
				permissions = (EGuildPermission)reader.Read7BitInt();
			}
			if (!May(character, guild, EGuildPermission.Manage, LocIdx.GuildCantUpdate))
			{
				return;
			}

			Rank rank = guild.Ranks.FirstOrDefault(r => r.ID == id);
			if (type == EGuildManageMsgType.AllowRequestToJoin)
			{
				guild.AllowRequests = allow;
			}
			else if (rank == null || (id == guild.Ranks.Max(r => r.ID) && permissions != EGuildPermission.All))
			{
				Cancel(character, true, LocIdx.GuildLeadPrmsns);
				return;
			}
			else
			{
				(rank.Title, rank.Permissions) = (title, permissions);
			}
			Update(guild, EGuildUpdateType.Data, w => WriteInfo(w, guild));
			SendRequests(guild);
		}

		/// <summary>
		/// Promote, demote or kick a member of a lower rank than the character's.
		/// </summary>
		private void MemberAction(Character character, Guild guild, EGuildMsgType type, int serial)
		{
			bool kick = type == EGuildMsgType.Cmsg_Action_Kick;
			if (!May(character, guild, kick ? EGuildPermission.Kick : EGuildPermission.Promote, kick ? LocIdx.GuildCantKick : LocIdx.GuildCantPromote))
			{
				return;
			}

			Character member = guild.Member(serial);
			int mine = guild.Members[character];
			if (member == null)
			{
				Cancel(character, true, LocIdx.GuildNotInYourGuild);
				return;
			}
			int rank = guild.Members[member];
			int promoted = guild.Ranks.Where(r => r.ID > rank).Select(r => r.ID).DefaultIfEmpty(rank).Min();
			int demoted = guild.Ranks.Where(r => r.ID < rank).Select(r => r.ID).DefaultIfEmpty(rank).Max();
			if (rank >= mine || (type == EGuildMsgType.Cmsg_Action_Promote && promoted >= mine))
			{
				Cancel(character, true, LocIdx.GuildCantPromoteRankHigher);
			}
			else if (type == EGuildMsgType.Cmsg_Action_Demote && demoted == rank)
			{
				Cancel(character, true, LocIdx.GuildAlreadyLowestRank);
			}
			else if (kick)
			{
				Remove(guild, member);
				SendData(member);
				Cancel(member, false, LocIdx.GuildYouWereKicked, guild.Name);
			}
			else
			{
				SetRank(guild, member, type == EGuildMsgType.Cmsg_Action_Promote ? promoted : demoted);
			}
		}

		/// <summary>
		/// The console's invitation: from a member whose rank may invite to a character playing with
		/// no guild. Returns what to print.
		/// </summary>
		internal string Invite(string fromName, string toName)
		{
			lock (_Server.Sync)
			{
				Character from = ChatHandlers.Playing(_Server, fromName)?.Character, to = ChatHandlers.Playing(_Server, toName)?.Character;
				Guild guild = from == null ? null : Of(from);
				if (guild == null || to == null)
				{
					return $"{fromName} must be playing in a guild and {toName} playing.";
				}
				if (!guild.RankOf(from).Permissions.HasFlag(EGuildPermission.Invite) || Of(to) != null)
				{
					return $"{fromName} may not invite, or {toName} has a guild.";
				}

				_Invited[to] = guild;
				SendPacket invitation = new SendPacket(OpCodes.SMSG_GUILD_INVITE);
				invitation._Stream.Write(guild.ID);
				invitation._Stream.WriteAsciiPrefix(from.Name);
				invitation._Stream.WriteAsciiPrefix(guild.Name);
				Online(to).Send(invitation);
				return $"{from.Name} invites {to.Name} to {guild.Name}.";
			}
		}

		/// <summary>
		/// The answer to the character's pending invitation, with the guild's ID: joins that guild if
		/// it accepts, the ID is that guild's and the guild is still there.
		/// </summary>
		private void InvitationResponse(Session session, PacketReader reader)
		{
			if (!session.RequireCharacter())
			{
				return;
			}

			Character character = session.Character;
			bool accept = reader.ReadBool();
			int guildID = reader.ReadInt();
			Console.WriteLine($"{session}: {character.Name} {(accept ? "accepts" : "declines")} the guild invitation.");
			if (_Invited.Remove(character, out Guild guild) && accept && guild.ID == guildID && _Guilds.Contains(guild) && Of(character) == null)
			{
				Join(guild, character);
			}
		}
	}
}
