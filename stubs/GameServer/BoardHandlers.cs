/*
 * The stand-in server's message boards, kept in memory for the server's life: the boards it starts with, the threads and
 * posts players add. Each request (CMSG_BULLETIN_MSG, the layouts of the client's
 * CmsgTavernBoardMessage) is answered with the screen it leads to, in the layouts the client's
 * UiViewTavernBoards reads (SMSG_BULLETIN_MSG): the board list, a page of a board's threads
 * (newest reply first), a page of a thread's posts. A page asked for past the end is the last one.
 * Staff (Counselor and up) may delete threads and edit or delete any post; a player may edit and
 * delete his own. Posts are written by the character playing and carry its portrait. A request
 * that fails is answered with Smsg_Cancel and the reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Packets;

namespace BELRIRA.Stubs
{
	internal sealed class BoardHandlers
	{
		internal const int ThreadsPerPage = 10, PostsPerPage = 5, LastPage = 8191;

		private sealed class Post
		{
			internal int ID;
			internal DateTime TimeUtc;
			internal Character Author;
			internal string Text, EditorName, EditReason;
			internal DateTime EditedUtc;
		}

		private sealed class Thread
		{
			internal int ID;
			internal string Title;
			internal readonly List<Post> Posts = new List<Post>();
		}

		private sealed class Board
		{
			internal int ID;
			internal string Name, Description;
			internal readonly List<Thread> Threads = new List<Thread>();
		}

		private readonly List<Board> _Boards = new List<Board>
		{
			new Board { ID = 1, Name = "General", Description = "Anything about the games." },
			new Board { ID = 2, Name = "Trading", Description = "Items wanted and offered." },
			new Board { ID = 3, Name = "Help", Description = "Questions and answers." },
		};
		private int _NextID = 1;

		internal BoardHandlers(GameServer server)
		{
			server.Register(OpCodes.CMSG_BULLETIN_MSG, Message);
		}

		private void Message(Session session, PacketReader reader)
		{
			if (!session.Require(SessionState.LoggedIn))
			{
				return;
			}

			var type = (ESocialBulletinMsgType)reader.ReadByte();
			if (type == ESocialBulletinMsgType.Cmsg_BoardList_Request)
			{
				SendList(session);
				return;
			}

			Board board = _Boards.FirstOrDefault(b => b.ID == reader.Read7BitInt());
			if (board == null)
			{
				Cancel(session, false, "That board does not exist.");
				return;
			}

			Character author = session.Character;
			bool isStaff = session.Account.AccessLevel >= EAccessLevel.Counselor;
			if (author == null && type != ESocialBulletinMsgType.Cmsg_BoardIndex_Request && type != ESocialBulletinMsgType.Cmsg_ThreadContents_Request)
			{
				Cancel(session, true, "Only a character may write on the boards.");
				return;
			}

			switch (type)
			{
				case ESocialBulletinMsgType.Cmsg_BoardIndex_Request:
					SendIndex(session, board, reader.Read7BitInt());
					return;

				case ESocialBulletinMsgType.Cmsg_CreateThread_Request:
				{
					string title = reader.ReadAsciiPrefix().Trim(), text = reader.ReadAsciiPrefix().Trim();
					if (title.Length == 0 || text.Length == 0)
					{
						Cancel(session, false, "A thread needs a title and a text.");
						return;
					}
					var thread = new Thread { ID = _NextID++, Title = title };
					thread.Posts.Add(new Post { ID = _NextID++, TimeUtc = DateTime.UtcNow, Author = author, Text = text });
					board.Threads.Add(thread);
					SendThread(session, board, thread, LastPage);
					return;
				}
			}

			Thread target = board.Threads.FirstOrDefault(t => t.ID == reader.Read7BitInt());
			if (target == null)
			{
				Cancel(session, false, "That thread does not exist.");
				return;
			}

			switch (type)
			{
				case ESocialBulletinMsgType.Cmsg_ThreadContents_Request:
					SendThread(session, board, target, reader.Read7BitInt());
					break;

				case ESocialBulletinMsgType.Cmsg_CreatePost_Request:
				{
					string text = reader.ReadAsciiPrefix().Trim();
					if (text.Length == 0)
					{
						Cancel(session, false, "A post needs a text.");
						return;
					}
					target.Posts.Add(new Post { ID = _NextID++, TimeUtc = DateTime.UtcNow, Author = author, Text = text });
					SendThread(session, board, target, LastPage);
					break;
				}

				case ESocialBulletinMsgType.Cmsg_EditPost_Request:
				case ESocialBulletinMsgType.Cmsg_DeletePost_Request:
				{
					int postID = reader.Read7BitInt();
					int index = target.Posts.FindIndex(p => p.ID == postID);
					if (index < 0 || !(isStaff || target.Posts[index].Author == author))
					{
						Cancel(session, false, index < 0 ? "That post does not exist." : "You may not change that post.");
						return;
					}

					if (type == ESocialBulletinMsgType.Cmsg_DeletePost_Request)
					{
						target.Posts.RemoveAt(index);
						if (target.Posts.Count == 0)
						{
							board.Threads.Remove(target);
							SendIndex(session, board, 0);
							return;
						}
					}
					else
					{
						Post post = target.Posts[index];
						post.Text = reader.ReadAsciiPrefix().Trim();
						post.EditReason = reader.ReadAsciiPrefix();
						post.EditorName = author.Name;
						post.EditedUtc = DateTime.UtcNow;
					}
					SendThread(session, board, target, Math.Min(index, target.Posts.Count - 1) / PostsPerPage);
					break;
				}

				case ESocialBulletinMsgType.Cmsg_DeleteThread_Request:
					if (!isStaff)
					{
						Cancel(session, false, "You may not delete threads.");
						return;
					}
					board.Threads.Remove(target);
					SendIndex(session, board, 0);
					break;

				default:
					session.Kick(BELRIRA.Core.Network.DisconnectReason.ProtocolError);
					break;
			}
		}

		/// <summary>
		/// The page asked for of a list, the last one when past the end, and how many pages it makes
		/// (at least one, though empty).
		/// </summary>
		internal static (int Page, int PageCount, List<T> Shown) Page<T>(List<T> items, int perPage, int page)
		{
			int pageCount = Math.Max(1, (items.Count + perPage - 1) / perPage);
			page = Math.Clamp(page, 0, pageCount - 1);
			return (page, pageCount, items.Skip(page * perPage).Take(perPage).ToList());
		}

		private static SendPacket Start(ESocialBulletinMsgType type)
		{
			var packet = new SendPacket(OpCodes.SMSG_BULLETIN_MSG);
			packet._Stream.Write((byte)type);
			return packet;
		}

		private void SendList(Session session)
		{
			SendPacket packet = Start(ESocialBulletinMsgType.Smsg_BoardList_Response);
			packet._Stream.Write7BitInt(_Boards.Count);
			foreach (Board board in _Boards)
			{
				packet._Stream.Write7BitInt(board.ID);
				packet._Stream.WriteAsciiPrefix(board.Name);
				packet._Stream.WriteAsciiPrefix(board.Description);
				packet._Stream.Write7BitInt(board.Threads.Sum(t => t.Posts.Count));
				packet._Stream.Write(board.Threads.Select(t => t.Posts[^1].TimeUtc).DefaultIfEmpty(DateTime.MinValue).Max().ToBinary());
			}
			session.Send(packet);
		}

		private static void SendIndex(Session session, Board board, int page)
		{
			List<Thread> threads = board.Threads.OrderByDescending(t => t.Posts[^1].TimeUtc).ToList();
			(page, int pageCount, List<Thread> shown) = Page(threads, ThreadsPerPage, page);

			SendPacket packet = Start(ESocialBulletinMsgType.Smsg_BoardIndex_Response);
			packet._Stream.Write7BitInt(board.ID);
			packet._Stream.WriteAsciiPrefix(board.Name);
			packet._Stream.Write7BitInt(page);
			packet._Stream.Write7BitInt(pageCount);
			packet._Stream.Write7BitInt(shown.Count);
			foreach (Thread thread in shown)
			{
				packet._Stream.Write7BitInt(thread.ID);
				packet._Stream.WriteAsciiPrefix(thread.Title);
				packet._Stream.Write7BitInt(thread.Posts.Count);
				packet._Stream.Write(thread.Posts[^1].TimeUtc.ToBinary());
				packet._Stream.WriteAsciiPrefix(thread.Posts[^1].Author.Name);
			}
			session.Send(packet);
		}

		private static void SendThread(Session session, Board board, Thread thread, int page)
		{
			(page, int pageCount, List<Post> shown) = Page(thread.Posts, PostsPerPage, page);
			bool isStaff = session.Account.AccessLevel >= EAccessLevel.Counselor;

			SendPacket packet = Start(ESocialBulletinMsgType.Smsg_ThreadContents_Response);
			packet._Stream.Write7BitInt(board.ID);
			packet._Stream.Write7BitInt(thread.ID);
			packet._Stream.WriteAsciiPrefix(thread.Title);
			packet._Stream.Write7BitInt(page);
			packet._Stream.Write7BitInt(pageCount);
			packet._Stream.Write(isStaff);
			packet._Stream.Write(isStaff);
			packet._Stream.Write7BitInt(shown.Count);
			foreach (Post post in shown)
			{
				packet._Stream.Write7BitInt(post.ID);
				packet._Stream.Write(post.TimeUtc.ToBinary());
				packet._Stream.WriteAsciiPrefix(post.Text);
				packet._Stream.Write(true);
				post.Author.WriteWithPortrait(packet._Stream);
				packet._Stream.Write(post.EditorName != null);
				if (post.EditorName != null)
				{
					packet._Stream.Write(post.EditedUtc.ToBinary());
					packet._Stream.WriteAsciiPrefix(post.EditorName);
					packet._Stream.WriteAsciiPrefix(post.EditReason ?? string.Empty);
				}
			}
			session.Send(packet);
		}

		private static void Cancel(Session session, bool isFatal, string reason)
		{
			SendPacket packet = Start(ESocialBulletinMsgType.Smsg_Cancel);
			packet._Stream.Write(isFatal);
			packet._Stream.WriteAsciiPrefix(reason);
			session.Send(packet);
		}
	}
}
