/*
 * Drives the tavern's guild screens: the constructor adds a guild view to the user interface and
 * subscribes to guild census events, and Dispose undoes both. ShowInitialScreen picks the
 * no-guild, pending or info screen from the client's guild cache. The view calls the SendMsg
 * methods, each of which sends one guild packet to the server. A received census raises the event,
 * which shows the census screen.
 */
using System;
using BELRIRA.Core;
using BELRIRA.Core.Network;
using BELRIRA.Core.UI;
using BELRIRA.Legacy.Client.UI.Views;
using BELRIRA.Packets.Tavern;

namespace BELRIRA.Legacy.Client.Modes.Tavern
{
	internal class SubmodeGuilds : ATavernSubmode
	{
		private readonly UiViewTavernGuilds _View;

		internal SubmodeGuilds(ModeTavern tavern) : base(tavern)
		{
			_View = CoreBusServices.Get<UserInterface>().ChildAdd(new UiViewTavernGuilds(this));
			// The handler stays attached until Dispose runs, so a submode dropped without Dispose
			// keeps reacting to census events.
			EventSink.GuildCensusReceived += EventSink_GuildCensusReceived;
		}

		internal override void Initialize() { }

		internal override void Dispose()
		{
			EventSink.GuildCensusReceived -= EventSink_GuildCensusReceived;
			_View.Dispose();
		}

		internal override void Update(double totalSeconds, double frameSeconds)
		{
		}

		internal void ShowInitialScreen()
		{
			// client should have already received smsg of guild info, if any.
			var clientState = CoreBusServices.Get<ClientState>();

			// With no client state registered, no screen is chosen and the view keeps whatever it
			// already shows.
			if (clientState == null)
			{
				return;
			}

			if (!clientState.GuildCache.HasGuild)
			{
				_View.NoGuild_Show();
			}
			else
			{
				// Any state other than Active, not only a pending one, lands on the pending
				// screen.
				if (clientState.GuildCache.GuildState != Assets.Constants.EGuildState.Active)
				{
					_View.GuildPendingScreen_Show();
				}
				else
				{
					_View.GuildInfoScreen_ShowInfo();
				}
			}
		}

		internal void RequestCensus(Boolean showInactiveGuilds = false)
		{
			// The pending screen goes up before the request is sent, and it stays until the census
			// event replaces it with the results.
			_View.GuildCensusScreen_ShowPending();
			CoreBusServices.Get<ClientPacketHandlers>().Send(CmsgTavernGuildMessage.CensusRequest(showInactiveGuilds));
		}

		internal void Exit()
		{
			// Leaving guilds hands control back to the tavern's chatroom submode; Tavern is the
			// value given to the constructor.
			Tavern!.RequestSubmodeChatroom();
		}

		internal void SendMsg_CreateGuild(String name, String initials, String description)
		{
			CoreBusServices.Get<ClientPacketHandlers>().Send(CmsgTavernGuildMessage.CreateNewGuild(name, initials, description));
		}

		internal void SendMsg_UpdateInfo(String description, String motd)
		{
			CoreBusServices.Get<ClientPacketHandlers>().Send(CmsgTavernGuildMessage.UpdateInfo(description, motd));
		}

		internal void SendMsg_Promote(Serial memberSerial)
		{
			CoreBusServices.Get<ClientPacketHandlers>().Send(CmsgTavernGuildMessage.PromoteMember(memberSerial));
		}

		internal void SendMsg_Demote(Serial memberSerial)
		{
			CoreBusServices.Get<ClientPacketHandlers>().Send(CmsgTavernGuildMessage.DemoteMember(memberSerial));
		}

		internal void SendMsg_Leave()
		{
			CoreBusServices.Get<ClientPacketHandlers>().Send(CmsgTavernGuildMessage.Leave());
		}

		internal void SendMsg_Kick(Serial memberSerial)
		{
			CoreBusServices.Get<ClientPacketHandlers>().Send(CmsgTavernGuildMessage.KickMember(memberSerial));
		}

		private void EventSink_GuildCensusReceived()
		{
			_View.GuildCensusScreen_Show();
		}

		internal void SendMsg_Request(Int32 selectedGuildID)
		{
			CoreBusServices.Get<ClientPacketHandlers>().Send(CmsgTavernGuildMessage.RequestToJoin(selectedGuildID));
		}

		internal void SendMsg_CancelRequest()
		{
			CoreBusServices.Get<ClientPacketHandlers>().Send(CmsgTavernGuildMessage.CancelRequestToJoin());
		}

		internal void SendMsg_ApproveRequest(Int32 serial)
		{
			CoreBusServices.Get<ClientPacketHandlers>().Send(CmsgTavernGuildMessage.ApproveRequestToJoin(serial));
		}

		internal void SendMsg_DenyRequest(Int32 serial)
		{
			CoreBusServices.Get<ClientPacketHandlers>().Send(CmsgTavernGuildMessage.DenyRequestToJoin(serial));
		}
	}
}
