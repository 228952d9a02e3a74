/*
 * The tavern's message boards (SubmodeBoards): each screen is built from the server's answer, and
 * each button asks SubmodeBoards for the next one. After the message type, the answers carry:
 *
 * Smsg_BoardList_Response: a count, then each board: its id, name, description, post count and
 *   the time of its last post (DateTime binary, a long; MinValue for none). Ids and counts are
 *   7-bit ints and text is ASCII, length first, here and below. A board's button asks for its index.
 * Smsg_BoardIndex_Response: the board's id and name, the page and the page count, a count, then
 *   each thread: its id, title, post count, the time of its last post and its author's name. A
 *   thread's button asks for its last page; Prev and Next ask for the pages either side, New Thread
 *   opens a form (title and text, neither empty) that creates one.
 * Smsg_ThreadContents_Response: the board's id, the thread's id and title, the page and the page
 *   count, whether this player may delete and edit posts of the thread (two bools), a count, then
 *   each post as UiTavernBoardPost reads it. Reply opens a form that posts to the thread; a post's
 *   Edit a form that replaces its text, its Delete asks first; Delete Thread asks first too.
 *
 * Back goes from a thread to the board's index page it came from, from an index to the board
 * list, and from the board list to the chatroom.
 */
using System;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets.Localization;
using BELRIRA.Legacy.Client.Modes.Tavern;
using BELRIRA.Legacy.Client.UI.Social.TavernBoard;

namespace BELRIRA.Legacy.Client.UI.Views
{
	internal class UiViewTavernBoards : UiAScreen
	{
		private readonly SubmodeBoards _Owner;
		private TextEntry _FormTitle;
		private TextEntry _FormText;

		internal int BoardID { get; private set; } = -1;
		internal int Page { get; private set; }
		internal int PageCount { get; private set; }
		internal int ThreadID { get; private set; } = -1;

		/// <summary>
		/// The boards, threads or posts of the screen shown, by id.
		/// </summary>
		internal ContainerScrollable Items { get; private set; }

		private int _IndexPage;

		internal override bool IsHiRes => true;

		internal UiViewTavernBoards(SubmodeBoards owner) : base(Colors.UiNeutralLightBlue, null)
		{
			_Owner = owner;
		}

		internal void ReceiveBoardList(PacketReader reader)
		{
			BoardID = ThreadID = -1;
			var bounds = StartNewScreen("BOARDS", "<Tavern", c => _Owner.BoardList_Exit());
			Items = ChildAdd(bounds.X, bounds.Y, new ContainerScrollable(bounds.Width, bounds.Height, Colors.EdgeBlack, Colors.WhiteOff));

			int count = reader.Read7BitInt();
			for (int i = 0; i < count; i++)
			{
				int id = reader.Read7BitInt();
				string name = reader.ReadAsciiPrefix();
				string description = reader.ReadAsciiPrefix();
				int postCount = reader.Read7BitInt();
				DateTime lastPost = DateTime.FromBinary(reader.ReadLong());
				Items.AddContainerItem(new UiTavernBoardButton(Items.WidthForItems, id, name, description, postCount, lastPost))
					.SubscribeToMouseClickLMB(c => _Owner.BoardList_RequestBoard(c.ID));
			}
		}

		internal void ReceiveBoardIndex(PacketReader reader)
		{
			BoardID = reader.Read7BitInt();
			string name = reader.ReadAsciiPrefix();
			Page = _IndexPage = reader.Read7BitInt();
			PageCount = reader.Read7BitInt();
			ThreadID = -1;

			var bounds = StartNewScreen(name, "<Boards", c => _Owner.BoardIndex_RequestList(), "New Thread", c => ShowForm("NEW THREAD", true, string.Empty, CreateThread));
			Items = ChildAdd(bounds.X, bounds.Y, new ContainerScrollable(bounds.Width, bounds.Height - 18, Colors.EdgeBlack, Colors.WhiteOff));

			int count = reader.Read7BitInt();
			for (int i = 0; i < count; i++)
			{
				int id = reader.Read7BitInt();
				string title = reader.ReadAsciiPrefix();
				int postCount = reader.Read7BitInt();
				DateTime lastPost = DateTime.FromBinary(reader.ReadLong());
				string lastAuthor = reader.ReadAsciiPrefix();
				Items.AddContainerItem(new UiTavernThreadButton(Items.WidthForItems, id, title, postCount, lastPost, lastAuthor))
					.SubscribeToMouseClickLMB(c => _Owner.BoardIndex_RequestThread(BoardID, c.ID));
			}

			AddPageButtons(bounds, c => _Owner.BoardIndex_RequestPrevPage(BoardID, Page), c => _Owner.BoardIndex_RequestNextPage(BoardID, Page));
		}

		internal void ReceiveThreadContents(PacketReader reader)
		{
			BoardID = reader.Read7BitInt();
			ThreadID = reader.Read7BitInt();
			string title = reader.ReadAsciiPrefix();
			Page = reader.Read7BitInt();
			PageCount = reader.Read7BitInt();
			bool mayDelete = reader.ReadBool();
			bool mayEdit = reader.ReadBool();

			var bounds = StartNewScreen(title, "<Board", c => _Owner.BoardIndex_RequestSpecificPage(BoardID, _IndexPage), "Reply", c => ShowForm("REPLY", false, string.Empty, Reply));
			Items = ChildAdd(bounds.X, bounds.Y, new ContainerScrollable(bounds.Width, bounds.Height - 18, Colors.EdgeBlack, Colors.WhiteOff));

			int count = reader.Read7BitInt();
			for (int i = 0; i < count; i++)
				Items.AddContainerItem(new UiTavernBoardPost(Items.WidthForItems, reader, mayDelete, mayEdit, Post_OnDelete, Post_OnEdit));

			AddPageButtons(bounds, c => _Owner.BoardIndex_RequestThread(BoardID, ThreadID, Page - 1), c => _Owner.BoardIndex_RequestThread(BoardID, ThreadID, Page + 1));
			if (mayDelete)
				this.CreateButton_Standard(bounds.Right - 180, bounds.Bottom - 15, 80, 15, Html.Build(Html.SpanDefault000, "Delete Thread"), Colors.GreyMedium, null,
					c => Confirm("Delete this thread and all its posts?", () => _Owner.ThreadContents_DeleteThread(BoardID, ThreadID)));
		}

		/// <summary>
		/// The page line under the list, with Back and Next where there is a page that way.
		/// </summary>
		private void AddPageButtons(Rectangle bounds, ControlEventHandler onPrev, ControlEventHandler onNext)
		{
			this.CreateLabel(Html.Build(Html.SpanDefault000, $"Page {Page + 1} of {Math.Max(1, PageCount)}"), bounds.X, bounds.Bottom - 13, 100, 12);
			if (Page > 0)
				this.CreateButton_Standard(bounds.Right - 96, bounds.Bottom - 15, 46, 15, Html.Build(Html.SpanDefault000, AutoLocalizeNumbers.Localize(LocIdx.Back)), Colors.GreyMedium, null, onPrev);
			if (Page + 1 < PageCount)
				this.CreateButton_Standard(bounds.Right - 46, bounds.Bottom - 15, 46, 15, Html.Build(Html.SpanDefault000, AutoLocalizeNumbers.Localize(LocIdx.Next)), Colors.GreyMedium, null, onNext);
		}

		#region Forms

		/// <summary>
		/// A form with a text (and a title, when asked) that hands both to onSend, neither empty;
		/// Back shows the screen the form came from again.
		/// </summary>
		private void ShowForm(string caption, bool withTitle, string text, Action<string, string> onSend)
		{
			int boardID = BoardID, threadID = ThreadID, page = Page;
			var bounds = StartNewScreen(caption, AutoLocalizeNumbers.Localize(LocIdx.Back), c => Return(boardID, threadID, page), "Send", c => Send(withTitle, onSend));
			Items = null;
			_FormTitle = null;

			if (withTitle)
			{
				this.CreateLabelShaded("Title:", bounds.X, bounds.Y + 2, 60, Colors.UiNeutralLightBlue);
				_FormTitle = this.CreateTextEntry(bounds.X + 64, bounds.Y, bounds.Width - 64, 15, string.Empty, LegacyConfig.MaxCharCountBoardTitle);
				bounds.Y += 20;
				bounds.Height -= 20;
			}

			_FormText = this.CreateTextEntry(bounds.X, bounds.Y, bounds.Width, bounds.Height, text, LegacyConfig.MaxCharCountBoardText, false, false, true);
		}

		private void Send(bool withTitle, Action<string, string> onSend)
		{
			string title = _FormTitle?.Text.Trim() ?? string.Empty;
			string text = _FormText.Text.Trim();
			if ((withTitle && title.Length == 0) || text.Length == 0)
			{
				Msgbox.Show(withTitle ? "A thread needs a title and a text." : "A post needs a text.");
				return;
			}

			onSend(title, text);
		}

		private void Return(int boardID, int threadID, int page)
		{
			if (threadID >= 0)
				_Owner.BoardIndex_RequestThread(boardID, threadID, page);
			else
				_Owner.BoardIndex_RequestSpecificPage(boardID, page);
		}

		private void CreateThread(string title, string text) => _Owner.BoardIndex_CreateThread(BoardID, title, text);

		private void Reply(string title, string text) => _Owner.ThreadContents_Reply(BoardID, ThreadID, text);

		private void Post_OnEdit(int postID, string text) => ShowForm("EDIT POST", false, text, (title, edited) => _Owner.ThreadContents_EditPost(BoardID, ThreadID, postID, edited));

		private void Post_OnDelete(int postID) => Confirm("Delete this post?", () => _Owner.ThreadContents_DeletePost(BoardID, ThreadID, postID));

		private static void Confirm(string question, Action onYes)
		{
			Msgbox.Show(question, new MsgboxBtnDef(AutoLocalizeNumbers.Localize(LocIdx.Yes), m => onYes()), new MsgboxBtnDef(AutoLocalizeNumbers.Localize(LocIdx.No), m => { }));
		}

		#endregion
	}
}
