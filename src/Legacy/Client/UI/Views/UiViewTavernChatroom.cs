/*
 * Builds a tavern chat screen: a tabbed chat history, a chat entry with a Send button, a player
 * list, and buttons that call the callbacks given at construction. Initialize derives every size
 * from Width, Height and the hi-res setting, and fills the player list from the client state's
 * serials. It then optionally posts a welcome line and finally invokes onUiInitialized. Each
 * Update polls the chat cache and appends new messages to the history. Clicking a player name
 * starts a whisper or opens a context menu, and the menu handler acts on the serial stored at
 * click time.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core;
using BELRIRA.Core.Display;
using BELRIRA.Core.Input;
using BELRIRA.Core.Network;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.UI.Social;
using BELRIRA.Legacy.Client.UI.Social.TavernChat;
using BELRIRA.Legacy.Client.UI.Windows;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Systems;
using BELRIRA.Legacy.Systems.Chat;
using BELRIRA.Packets.Admin;
using BELRIRA.Core.Data.ContextMenus;

namespace BELRIRA.Legacy.Client.UI.Views
{
	internal class UiViewTavernChatroom : UiAScreen
	{
		private readonly Action _OnUiInitialized;
		private readonly Action _ClickExit;
		private readonly Action _ClickBoards;
		private readonly Action _ClickGuilds;
		private readonly Action _ClickRecords;
		private readonly UiTextEntryChat.SendMessageHandler _OnSendMessage;
		private readonly bool _ShowWelcomeMessage;

		private UiTextEntryChat _ChatEntry;
		private UiListText _ChatHistory;
		/// <summary>
		/// Set when a player name is clicked. The context menu handler reads it later to know which
		/// player the chosen item applies to.
		/// </summary>
		private Serial _ClickedSerial;
		private UiTavernListPlayers _PlayersList;

		internal override bool IsHiRes => true;

		internal UiListText ChatroomTextList => _ChatHistory;

		internal UiViewTavernChatroom(UiTextEntryChat.SendMessageHandler onSendMsg, Action onUiInitialized,
			Action onClickExit, Action onClickBoards, Action onClickGuilds, Action onClickHallOfHeroes, bool showWelcomeMessage) : base(BELRIRA.Assets.Colors.PurpleDark)
		{
			_OnUiInitialized = onUiInitialized;
			_ClickExit = onClickExit;
			_ClickBoards = onClickBoards;
			_ClickGuilds = onClickGuilds;
			_ClickRecords = onClickHallOfHeroes;
			_OnSendMessage = onSendMsg;
			_ShowWelcomeMessage = showWelcomeMessage;
		}

		private void CreateWelcomeMessage(int count)
		{
			ClientState state = CoreBusServices.Get<ClientState>();

			// Posted as a system message that is not kept across mode changes, with an empty
			// sender.
			EventSink.InvokeMessage(EMessageType.System_NotPersistedBetweenModes, string.Empty,
				"Welcome to the Tavern.");
		}

		internal override void Initialize()
		{
			base.Initialize();

			// z is the horizontal margin and column gap, and x is the top offset; both are used as
			// positions in ChildAdd.
			int z = Settings.IsHiResMode ? 5 : 4;
			int x = Settings.IsHiResMode ? 5 : 4;
			int bottomPadding = Settings.IsHiResMode ? 4 : 2;

			int listPlayersWidth = Settings.IsHiResMode ? 100 : 80;

			// The chat width is what is left after the player list and three gaps, e.g. hi-res at
			// Width 640 gives 640 - 100 - 15 = 525.
			int chatPadding = Width - listPlayersWidth - (z * 3);
			// Left edge of the right-hand buttons, e.g. 525 + 10 - 1 = 534, one pixel left of the
			// player list at 535.
			int rightEdge = (chatPadding + (z * 2)) - 1;
			int optionWidth = listPlayersWidth + 2;
			int btnWidthMedium = listPlayersWidth / 2;
			int btnWidthLarge = Settings.IsHiResMode ? 50 : 40;
			int btnHeight = Settings.IsHiResMode ? 15 : 12;

			// Example with hi-res at Height 400: chatHeight = 400 - 15 - 10 - 4 = 371. The player
			// list then gets 371 - 34 = 337, leaving two button rows above the entry row.
			int chatHeight = (Height - btnHeight) - (z * 2) - (bottomPadding);
			int listPlayersheight = chatHeight - ((btnHeight + 2) * 2);

			_ChatHistory = ChildAdd(z, x,
				new UiListText(chatPadding, chatHeight, true, BELRIRA.Assets.Colors.PurpleDark)
				{
					IndentText = true,
					OptionMarkMessagesAsTavern = true
				}
			);
			_ChatHistory.SetTabs(_ChatHistory, BELRIRA.Assets.Colors.PurpleDarker, ChatHistory_OnSwitchTab,
				ChatTabSets.TavernSet);

			// Placed just below the history and one pixel further left. It is narrowed by
			// btnWidthLarge so the Send button fits on its right.
			_ChatEntry = ChildAdd(
				(z - 1), _ChatHistory.Y + _ChatHistory.Height + bottomPadding,
				UiTextEntryChat.CreateChatEntryPersistentNonModal(
					_ChatHistory.Width - btnWidthLarge, btnHeight + 1,
					BELRIRA.Assets.Colors.PurpleDark, true, _OnSendMessage, ChatEntry_OnSwitchMode
				));

			UiCtors.CreateButton_Standard(
				this,
				btnX: _ChatEntry.X + _ChatEntry.Width + 2,
				btnY: _ChatEntry.Y,
				btnWidth: btnWidthLarge,
				btnHeight: btnHeight,
				caption: "Send",
				colColor: BELRIRA.Assets.Colors.PurpleDark
			)
			.SubscribeToMouseClickLMB(BtnSend_MouseClick);

			_PlayersList = ChildAdd(
				((chatPadding) + (z * 2)), x,

				new UiTavernListPlayers(listPlayersWidth, listPlayersheight, BELRIRA.Assets.Colors.PurpleDark)
			);
			_PlayersList.OnClickEntry += PlayersList_OnClickPlayerName;

			IList<Serial> playersOnline = CoreBusServices.Get<ClientState>(true).AllSerials;

			InitializeList(playersOnline);

			// Guilds sits half a list width to the right of Boards, both two button rows above the
			// entry.
			UiCtors.CreateButton_Standard(
				this,
				btnX: (rightEdge + listPlayersWidth / 2 + 2),
				btnY: _ChatEntry.Y - ((btnHeight + 2) * 2),
				btnWidth: listPlayersWidth / 2,
				btnHeight: btnHeight,
				caption: Html.Build(Html.SpanDefault000, "Guilds"),
				colColor: BELRIRA.Assets.Colors.GreyMedium
			)
			.SubscribeToMouseClickLMB(BtnGuilds_MouseClick);

			UiCtors.CreateButton_Standard(
				this,
				btnX: rightEdge,
				btnY: _ChatEntry.Y - ((btnHeight + 2) * 2),
				btnWidth: listPlayersWidth / 2,
				btnHeight: btnHeight,
				caption: Html.Build(Html.SpanDefault000, "Boards"),
				colColor: BELRIRA.Assets.Colors.GreyMedium
			)
			.SubscribeToMouseClickLMB(BtnBoards_MouseClick);

			// One row above the entry row and spanning the full option width.
			UiCtors.CreateButton_Standard(
				this,
				btnX: rightEdge,
				btnY: _ChatEntry.Y - (btnHeight + 2),
				btnWidth: optionWidth,
				btnHeight: btnHeight,
				caption: Html.Build(Html.SpanDefault000, "Hall of Records"),
				colColor: BELRIRA.Assets.Colors.GreyMedium
			)
			.SubscribeToMouseClickLMB(BtnRecords_MouseClick);

			// Shares the entry's row so Leave lines up with the Send button.
			UiCtors.CreateButton_Standard(
				this,
				btnX: rightEdge,
				btnY: _ChatEntry.Y,
				btnWidth: optionWidth,
				btnHeight: btnHeight,
				caption: Html.Build(Html.SpanDefault000, "Leave"),
				colColor: BELRIRA.Assets.Colors.GreyMedium
			)
			.SubscribeToMouseClickLMB(BtnLeave_MouseClick);

			if (_ShowWelcomeMessage)
			{
				CreateWelcomeMessage(playersOnline.Count);
			}

			// Invoked last, after every child control exists.
			_OnUiInitialized?.Invoke();
		}

		internal override void Dispose()
		{
			base.Dispose();
		}

		internal override void Update(double totalSeconds, double frameSeconds)
		{
			ClientState state = CoreBusServices.Get<ClientState>(false);

			if (state != null)
			{
				// Only the message types the history currently shows are requested, so other
				// messages are not added here.
				IEnumerable<ChatMessage> messages = state.ChatCache.PollForNewMessages(_ChatHistory.MsgTypes, true);
				foreach (ChatMessage msg in messages)
				{
					_ChatHistory?.AddMessageChat(msg);
				}
			}

			base.Update(totalSeconds, frameSeconds);
		}

		internal void UpdatePlayer(GenericPlayer player)
		{
			_PlayersList?.AddEntry(player);
		}

		private void ChatHistory_OnSwitchTab()
		{
			ChatUtility.ChatHistory_OnSwitchTab(_ChatHistory, GetChatEntry);
		}

		private void ChatEntry_OnSwitchMode( EMessageType msgType, string whisperTarget )
		{
			ChatUtility.ChatEntry_OnSwitchMode( _ChatEntry, _ChatHistory, msgType, whisperTarget, false );
		}

		/// <summary>
		/// Ignores the parameter and always returns the one entry created in Initialize.
		/// </summary>
		private UiTextEntryChat GetChatEntry(bool unusedParamAlwaysCreate)
		{
			return _ChatEntry;
		}

		private void BtnSend_MouseClick(AControl c)
		{
			_ChatEntry.Send();
		}

		private void BtnGuilds_MouseClick(AControl c)
		{
			_ClickGuilds();
		}

		private void BtnBoards_MouseClick(AControl c)
		{
			_ClickBoards();
		}

		private void BtnRecords_MouseClick(AControl c)
		{
			_ClickRecords();
		}

		private void BtnLeave_MouseClick(AControl c)
		{
			_ClickExit();
		}

		private void PlayersList_OnClickPlayerName(int serial, MouseButton button)
		{

			GenericPlayer player = CoreBusServices.Get<ClientState>().GetPlayer( (Serial)serial );

			// A serial with no known player makes the click do nothing.
			if (player != null)
			{
				_ClickedSerial = (Serial)serial;

				switch (button)
				{
					case MouseButton.Left:
						_ChatEntry.SetMessage(EMessageType.Whisper, null, player.Name);
						break;
					case MouseButton.Right:
						Point mousePosition = CoreBusServices.Get<UserInterface>(true).UiMousePosition;
						ContextMenu menu = new ContextMenu(player.Name, _ClickedSerial)
									.AddMenuItem( new ContextMenuItem( "Whisper", 0 ) )
									.AddMenuItem( new ContextMenuItem( "Complain", 1 ) );
						// If LegacyFeatures is not available, the lifted comparison with null is
						// false and Notes is not offered.
						if (CoreBusServices.Get<LegacyFeatures>()?.AccessLevel >= EAccessLevel.Counselor)
							menu.AddMenuItem( new ContextMenuItem( "Notes", 2 ) );
						UiWindowToolTipContextMenu.Show(
							menu
							, mousePosition.X, mousePosition.X, mousePosition.Y
							, PlayerContextMenu_OnClick
						);
						break;
				}
			}
		}

		private void PlayerContextMenu_OnClick(UiWindowToolTipContextMenu menu, int menuIdentifier, Serial serial, int index)
		{
			// The indexes follow the order the items were added: Whisper 0, Complain 1, Notes 2.
			switch (index)
			{
				case (0):
				{
					// Looks the player up again by the stored serial; if none is found, no whisper
					// is set.
					GenericPlayer player = CoreBusServices.Get<ClientState>().GetPlayer( _ClickedSerial );
					if (player != null)
					{
						_ChatEntry.SetMessage( EMessageType.Whisper, null, player.Name );
					}
				}
				break;

				case (1):
							_ChatHistory.AddEntryHued("The complaint system is still under construction. Check back later!", BELRIRA.Assets.Colors.ThiefRed);
				break;

				case (2):
					PlayerContext_OnNotes();
				break;
			}
		}

		private void PlayerContext_OnNotes()
		{
			// Asks for all account notes on the stored serial.
			CoreBusServices.Get<ClientPacketHandlers>()
				.Send(new CmsgAccountNote(_ClickedSerial, EAccountNoteRequest.RequestAll));
		}

		/// <summary>
		/// Adds an entry to the player list for each serial through UpdatePlayer, using the player
		/// that ClientState returns for it.
		/// </summary>
		private void InitializeList( IEnumerable<Serial> serialsOnline )
		{
			ClientState state = CoreBusServices.Get<ClientState>(true);
			foreach (Serial serial in serialsOnline)
			{
				GenericPlayer player = state.GetPlayer(serial);
				UpdatePlayer(player);
			}
		}
	}
}
