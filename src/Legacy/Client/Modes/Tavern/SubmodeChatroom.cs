/*
 * Runs the tavern chatroom submode. It shows the chatroom view, turns the view's buttons into
 * tavern submode requests, and sends chat lines that pass the sanity check. The view is told
 * whether to start fresh. When restoring, OnUiInitialized reloads the saved lines once the UI is
 * ready. Dispose stores the shown lines and the cache's handled messages on the tavern, which is
 * what a later restore reads back.
 */
using System;
using BELRIRA.Core.Network;
using BELRIRA.Core.Utilities;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.UI;
using BELRIRA.Legacy.Client.UI.Views;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Systems.Chat;
using BELRIRA.Legacy.Systems.Sanity;
using BELRIRA.Packets;

namespace BELRIRA.Legacy.Client.Modes.Tavern
{
	internal class SubmodeChatroom : ATavernSubmode
	{
		private UiViewTavernChatroom _View;
		private readonly bool _RestoreChat;

		internal SubmodeChatroom(ModeTavern tavern, bool restoreChat) : base(tavern)
		{
			this._RestoreChat = restoreChat;

			// Player updates refresh the view. Dispose removes this subscription.
			EventSink.OnMobileUpdated += this.EventSink_OnMobileUpdated;

			this._View = CoreBusServices.Get<BELRIRA.Core.UI.UserInterface>(true).ChildAdd<UiViewTavernChatroom>
			(
				new UiViewTavernChatroom(this.TavernSendMessage, this.OnUiInitialized, this.BtnExit_OnClick, this.BtnBoards_OnClick, this.BtnGuilds_OnClick, this.BtnRecords_OnClick, !restoreChat)
			);
		}

		internal override void Initialize()
		{
		}

		internal override void Dispose()
		{
			// Must run before _View.Dispose, because it reads the view's text list.
			this.Tavern.SavedChatMessages = this._View.ChatroomTextList.SaveMessages();
			this.Tavern.ShownChatMessages = CoreBusServices.Get<ClientState>(false)?.ChatCache.GetHandledMessages(this._View.ChatroomTextList.MsgTypes);

			EventSink.OnMobileUpdated -= this.EventSink_OnMobileUpdated;

			this._View.Dispose();
		}

		private void OnUiInitialized()
		{
			if (this._RestoreChat)
			{
				this._View.ChatroomTextList.LoadMessages(this.Tavern.SavedChatMessages);
				// The restored lines hold the cache's messages shown before, which its tab selection handed out again: only the others are added
				foreach (var shown in this.Tavern.ShownChatMessages ?? Array.Empty<ChatMessage>())
					shown.Handled = true;
			}
		}

		internal override void Update(double totalSeconds, double frameSeconds)
		{
		}

		private void EventSink_OnMobileUpdated(GenericPlayer player)
		{
			this._View.UpdatePlayer(player);
		}

		private void BtnExit_OnClick()
		{
			// Sends the new location to the server first, then raises the local move-to-street
			// event.
			CoreBusServices.Get<ClientPacketHandlers>(true).Send(new CmsgChangeLocation(EGameMode.InStreet));

			EventSink.InvokeMoveToStreet();
		}

		private void BtnBoards_OnClick()
		{
			this.Tavern.RequestSubmodeBoards();
		}

		private void BtnGuilds_OnClick()
		{
			this.Tavern.RequestSubmodeGuilds();
		}

		private void BtnRecords_OnClick()
		{
			this.Tavern.RequestSubmodeRecords();
		}

		private void TavernSendMessage(EMessageType msgType, string message, string whisperTarget)
		{
			// A rejected message is dropped without feedback. Only the sanitized text is sent.
			if (!ChatSanity.IsChatMessageAcceptable(message, out string sanitizedMsg))
			{
				return;
			}

			CoreBusServices.Get<ClientPacketHandlers>(true).Send(new CmsgMessage(msgType, whisperTarget, sanitizedMsg));
		}
	}
}
