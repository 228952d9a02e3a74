using System.Collections.Generic;
using System.Linq;

using BELRIRA.Core.IO;
using BELRIRA.Core.Network;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Localization;
using BELRIRA.Legacy.Client;
using BELRIRA.Legacy.Client.Modes;
using BELRIRA.Packets.Tavern;

namespace BELRIRA.Legacy.Systems.Guilds
{
	public class LegacyClientGuildCache
	{
		/// <summary>
		/// There is a guild leader MsgBox invitation is for name/initial, this is the preserve the GuildID
		/// so they can accept the invitation, the packet that prompts it does not hold the ID, but need the ID
		/// when we reply with a accept/rejct
		/// </summary>
		private int _InivitationGuildID = 0;

        /// <summary>True if this player is in a guild.  If true, then you can expect Name Abbreviation Description, and other properties to be not null</summary>
        internal bool HasGuild { get; private set; }
        /// <summary>True if this player has at least one guild request pending, can't be true if HasGuild is true</summary>
        internal bool HasOpenRequestToJoinGuild { get; private set; }
        /// <summary>Guild's Name, will be null if !HasGuild</summary>
        internal string Name { get; private set; }
        /// <summary>Guild's Abbreviation, will be null if !HasGuild</summary>
        internal string Abbreviation { get; private set; }
        /// <summary>Guild's Description, will be null if !HasGuild</summary>
        internal string Description { get; private set; }
        /// <summary>Guild's Message Of The Day, will be null if !HasGuild</summary>
        internal string MOTD { get; private set; }
        /// <summary>True if I can submit a request to join the guild</summary>
        internal bool AllowsGuildRequests { get; private set; }
        /// <summary>Current state of the guild</summary>
        internal EGuildState GuildState { get; private set; }
        /// <summary>If false, then there is no census data, and CensusHasInactive is invalid as a result</summary>
        internal bool HasCensusData { get; private set; }
        /// <summary>List of ranks guild has.  This will not be null even if !HasGuild</summary>
        internal List<GuildRank> Ranks { get; private set; }
        /// <summary>List of guild members.  This will not be null even if !HasGuild</summary>
        internal List<GuildMember> Members { get; private set; }
        /// <summary>List of guild requests you have submitted</summary>
        internal List<GuildRequest> Requests { get; private set; }
        /// <summary>Returns the Minimum Rank ID for this Guild</summary>
        internal int MinRankID
        {
            get { return Ranks.Min(d => d.ID); }
        }
        /// <summary>Returns the Maximum Rank ID for this Guild</summary>
        internal int MaxRankID
        {
            get { return Ranks.Max(d => d.ID); }
        }
        /// <param name="current">Current ID</param>
        /// <returns>The lower ID than the one given, or the same one if one is not found</returns>
        internal int PreviousRankID(int current)
        {
            int tmp = int.MinValue;
            foreach(var rank in Ranks.Where(d=>(d.ID < current) && (d.ID > tmp)))
                tmp = rank.ID;
            if (tmp == int.MinValue)
                tmp = current;
            return tmp;
        }
        /// <param name="current">Current ID</param>
        /// <returns>The next higher ID than the one given, or the same one if one is not found</returns>
        internal int NextRankID(int current)
        {
            int tmp = int.MaxValue;
            foreach (var rank in Ranks.Where(d => (d.ID > current) && (d.ID < tmp)))
                tmp = rank.ID;
            if (tmp == int.MaxValue)
                tmp = current;
            return tmp;
        }
        /// <summary>Returns my rank, or null if there is no data or I don't have a guild</summary>
        internal GuildRank MyRank
        {
            get
            {
                Serial serial = CoreBusServices.Get<ClientState>(false)?.PlayerSerial ?? Serial.Zero;
                GuildMember mem = GetMember(serial, true);
                if (mem == null)
                    return null;
                return GetRank(mem.Rank);
            }
        }

        /// <summary>Data gotten from a manual guild census request.</summary>
        internal List<GuildCensus> Census { get; private set; }
        /// <summary>True if the last census result had inactive guild members</summary>
        internal bool CensusHasInactive { get; private set; }
        
        internal LegacyClientGuildCache()
		{
            Ranks = new List<GuildRank>();
            Members = new List<GuildMember>();
            Requests = new List<GuildRequest>();
            Census = new List<GuildCensus>();
		}
        #region Packet Handlers
        /// <summary>Handle incoming messages from the server that are related to Guilds that are not covered by another method</summary>
        internal void ReceiveMessage(SmsgGuildMessage p)
        {
            EGuildMsgType type = (EGuildMsgType)p.Reader.ReadByte();
            switch (type)
            {
                default:
                    break;
                case EGuildMsgType.Smsg_Create_Response:
                    if (!p.Reader.ReadBool())//Failure
                    {
                        Msgbox.Show(p.Reader.ReadLocalizedMessage());
                        return;
                    }

                    if (LegacyConfig.GuildsMustBeApproved)
                        Msgbox.Show(AutoLocalizeNumbers.Localize(LocIdx.GuildMsg_CreationSuccessful_Pending), new MsgboxBtnDef(AutoLocalizeNumbers.Localize(LocIdx.OK), BtnPendingOk_Click));
                    else
                        Msgbox.Show(AutoLocalizeNumbers.Localize(LocIdx.GuildMsg_CreationSuccessful), new MsgboxBtnDef(AutoLocalizeNumbers.Localize(LocIdx.OK), BtnCreatedOk_Click))
                        ;
                    break;
                case EGuildMsgType.Smsg_GuildData:
                    {
                        HasGuild = p.Reader.ReadBool();
                        if (HasGuild)
                            ReceiveGuildData(p.Reader);
                        else
                        {
                            HasOpenRequestToJoinGuild = p.Reader.ReadBool();
                            ClearGuildData();
                        }
                    }
                    break;
                case EGuildMsgType.Smsg_GuildDataUpdate:
                    {
                        ReceiveGuildDataUpdate(p.Reader);
                    }
                    break;
                case EGuildMsgType.Smsg_Census_Request_Response:
                    ReceiveGuildCensus(p.Reader);
                    break;
                case EGuildMsgType.Smsg_GuildRequestsList:
                    ReceiveGuildRequests(p.Reader);
                    break;
                case EGuildMsgType.Smsg_Cancel:
                    {
                        bool fail = p.Reader.ReadBool();
                        var message = p.Reader.ReadLocalizedMessage();
                        if (fail)
                            Msgbox.Show(message);
                        else
                            Msgbox.Show(message);
                        break;
                    }
                case EGuildMsgType.Cmsg_Census_Request:
                case EGuildMsgType.Cmsg_GuildDataUpdate:
                    break;//Client to server
            }
        }

        private void BtnPendingOk_Click(AMsgbox msgbox)
        {
            (CoreBusServices.Get<BELRIRA.Core.CoreKernel>(true).CurrentMode as ModeTavern)?.RequestSubmodeChatroom();
        }

        private void BtnCreatedOk_Click(AMsgbox msgbox)
        {
            (CoreBusServices.Get<BELRIRA.Core.CoreKernel>(true).CurrentMode as ModeTavern)?.RequestSubmodeGuilds();
        }

        /// <summary>Handle incoming packet invitation from another player from a guild leader asking me to join in another process that is NOT covered by other methods</summary>
        internal void ReceiveInvitation(SmsgGuildInvitation p)
        {
            _InivitationGuildID = p.GuildID;
            Msgbox.Show(AutoLocalizeNumbers.Localize(LocIdx.GuildInvitation, p.InvitingPlayerName, p.GuildName),
                new MsgboxBtnDef(AutoLocalizeNumbers.Localize(LocIdx.Yes), GuildInvitation_BtnYes_OnClick),
                new MsgboxBtnDef(AutoLocalizeNumbers.Localize(LocIdx.No), GuildInvitation_BtnNo_OnClick));
        }

        private void GuildInvitation_BtnYes_OnClick(AMsgbox caller)
        {
            CoreBusServices.Get<ClientPacketHandlers>(true).Send(new CmsgGuildInvitationResponse(true, _InivitationGuildID));
        }
        private void GuildInvitation_BtnNo_OnClick(AMsgbox caller)
        {
            CoreBusServices.Get<ClientPacketHandlers>(true).Send(new CmsgGuildInvitationResponse(false, _InivitationGuildID));
        }

        /// <summary>Clears all guild data, used when no guild data is available</summary>
        private void ClearGuildData()
        {
            HasGuild = false;
            Ranks.Clear();
            Members.Clear();
        }

        /// <summary>Beginning of updating a cached guild data using a packet.</summary>
        private void ReceiveGuildData(IReader reader)
        {
            if (!ReadGuildInfo(reader))
                return;
            //Guild is valid
            int memberCount = reader.Read7BitInt();
            for(int i=0;i<memberCount;i++)
                ReadMember(reader);
        }

        /// <summary>Beginning of take packet data and reading guild requests</summary>
        private void ReceiveGuildRequests(IReader reader)
        {
            int cnt = reader.Read7BitInt();
            Requests.Clear();
            for(int i=0;i<cnt;i++)
            {
                Requests.Add(new GuildRequest(reader));
            }
        }

        /// <summary>Beginning of updating a cached guild, partial data update.</summary>
        private void ReceiveGuildDataUpdate(IReader reader)
        {
            EGuildUpdateType type = (EGuildUpdateType)reader.ReadByte();
            switch(type)
            {
                default:
                    break;
                case EGuildUpdateType.Data:
                    ReadGuildInfo(reader);
                    break;
                case EGuildUpdateType.MemberAdd:
                    ReadMember(reader);
                    break;
                case EGuildUpdateType.MemberRemove:
                    {
                        Serial serial = (Serial)reader.ReadInt();
                        Members.RemoveAll(d => d.Serial == serial);
                        EventSink.InvokeGuildRosterMemberUpdate(serial);
                    }
                    break;
                case EGuildUpdateType.MemberOnlineStatus:
                    {
                        Serial serial = (Serial)reader.ReadInt();
                        GuildMember mem = GetMember(serial);
                        mem.UpdateOnline(reader);
                        EventSink.InvokeGuildRosterMemberUpdate(serial);
                    }
                    break;
                case EGuildUpdateType.MemberRank:
                    {
                        Serial serial = (Serial)reader.ReadInt();
                        GuildMember mem = GetMember(serial);
                        mem.Rank = reader.Read7BitInt();
                        EventSink.InvokeGuildRosterMemberUpdate(serial);
                    }
                    break;
            }
        }

        /// <summary>Reads guild name, initials, motd, and descriptions and ranks</summary>
        /// <returns>True if more data is expected, on false if only name/inits/state are sent, if state of guild is active, true will be returned</returns>
        private bool ReadGuildInfo(IReader reader)
        {
            if(reader.ReadBool())
            {
                Name = reader.ReadAsciiPrefix();
                Abbreviation = reader.ReadAsciiPrefix();
                GuildState = (EGuildState)reader.ReadByte();
                if (GuildState != EGuildState.Active)
                    return false;
                Description = reader.ReadAsciiPrefix();
                MOTD = reader.ReadAsciiPrefix();
                AllowsGuildRequests = reader.ReadBool();
            }
            if(reader.ReadBool())
            {
                ReadRanks(reader);
            }
            return true;
        }

        /// <summary>Reads and builds ranks</summary>
        private void ReadRanks(IReader reader)
        {
            int cnt = reader.Read7BitInt();
            Ranks.Clear();
            for (int i = 0; i < cnt; i++)
                Ranks.Add(new GuildRank(reader));
        }

        /// <summary>Read member data from packet</summary>
        private void ReadMember(IReader reader)
        {
            Serial serial = (Serial)reader.ReadInt();
            GuildMember mem = GetMember(serial);
            mem.Update(reader);
        }
        #endregion
        #region Helper Methods
        /// <summary>Returns the guild-member with the given serial</summary>
        /// <param name="addIfDoesNotExist">Creates a new guild member if the player isn't in guild for when data comes online</param>
        internal GuildMember GetMember(Serial serial, bool addIfDoesNotExist = true)
        {
            if (!HasGuild)
                return null;
            GuildMember mem = Members.Where(d => d.Serial == serial).FirstOrDefault();
            if (mem == null && addIfDoesNotExist)
                Members.Add(mem = new GuildMember(serial));
            return mem;
        }

        /// <summary>Returns the guild-rank for one of the guilds ranks</summary>
        /// <param name="rank">Use an ID from member.Rank</param>
        internal GuildRank GetRank(int rank)
        {
            if (!HasGuild)
                return null;
            GuildRank grem = Ranks.Where(d => d.ID == rank).FirstOrDefault();
            if (grem == null && Ranks.Count > 0)
            {//Try the default position, the most important check, should stop massive problems
                int minRank = Ranks.Min(d => d.ID);
                grem = Ranks.Where(d => d.ID == minRank).FirstOrDefault();
            }
            return grem;
        }

        /// <summary>Send the message to allow guild members to be requested, this sends packet and adjusts the client cached value to correctly disable/enable options</summary>
        internal void SendAllowRequests(bool allowRequests)
        {
            if (!MyRank.Permissions.HasFlag(EGuildPermission.Manage))
                return;//Illegal
            if (AllowsGuildRequests == allowRequests)
                return;//No change
            AllowsGuildRequests = allowRequests;
            CoreBusServices.Get<ClientPacketHandlers>(true).Send(CmsgTavernGuildMessage.SetRequestsAllowed(allowRequests));
        }

        internal void SendUpdateRanks(int rankID, string rankTitle, EGuildPermission permission)
        {
            if (!MyRank.Permissions.HasFlag(EGuildPermission.Manage))
                return;//Illegal
            var rank = Ranks.Where(d => d.ID == rankID).FirstOrDefault();
            if (rank == null)
                return;
            rank.Title = rankTitle;
            rank.Permissions = permission;
            CoreBusServices.Get<ClientPacketHandlers>(true).Send(CmsgTavernGuildMessage.ManageRank(rankID, rankTitle, permission));
        }

        internal static EGuildPermission MakeGuildPermission(bool invite, bool kick, bool promote, bool ranks, bool info, bool approve)
        {
            EGuildPermission perm = EGuildPermission.None;
            if (invite) perm |= EGuildPermission.Invite;
            if (kick) perm |= EGuildPermission.Kick;
            if (promote) perm |= EGuildPermission.Promote;
            if (ranks) perm |= EGuildPermission.Manage;
            if (info) perm |= EGuildPermission.SetInfo;
            if (approve) perm |= EGuildPermission.ApproveRequests;
            return perm;
        }
        #endregion


        #region Guild Census (manually triggered about-more-info)
        /// <summary>Clears census data, all census data here is for completing a Census Response</summary>
        private void ResetCensus()
        {
            HasCensusData = false;
            Census.Clear();
        }

        /// <summary>Read a census from the packet</summary>
        private void ReceiveGuildCensus(PacketReader reader)
        {
            Census.Clear();
            CensusHasInactive = reader.ReadBool();
            int cnt = reader.ReadInt();
            for (int i=0;i<cnt;i++)
                Census.Add(new GuildCensus(reader));
            HasCensusData = true;
            EventSink.InvokeGuildCensusReceived();
        }
        #endregion
    }
}
