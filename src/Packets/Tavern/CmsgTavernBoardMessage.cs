/*
 * Builds bulletin board requests that all pass 144 to the base constructor. The private
 * constructor writes a one-byte ESocialBulletinMsgType first, then each static factory picks that
 * type and appends its own fields, so the layouts differ only after that leading byte. IDs and
 * page numbers are written as 7-bit ints, and titles and texts with WriteAsciiPrefix.
 */
using BELRIRA.Core.Network;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Packets.Tavern
{
    internal class CmsgTavernBoardMessage : SendPacket
    {
        /// <summary>
        /// The constructor is private so that every instance starts with a type byte chosen by one
        /// of the factories below.
        /// </summary>
        private CmsgTavernBoardMessage(ESocialBulletinMsgType msgType) : base(144)
        {
            _Stream.Write((byte)msgType);
        }

        /// <summary>
        /// The board list request carries only the type byte.
        /// </summary>
        internal static CmsgTavernBoardMessage RequestBoardList()
        {
            var packet = new CmsgTavernBoardMessage(ESocialBulletinMsgType.Cmsg_BoardList_Request);
            return packet;
        }

        /// <summary>
        /// Writes the board ID, then the page number.
        /// </summary>
        internal static CmsgTavernBoardMessage RequestBoardIndex(int boardID, int page)
        {
            var packet = new CmsgTavernBoardMessage(ESocialBulletinMsgType.Cmsg_BoardIndex_Request);
            packet._Stream.Write7BitInt(boardID);
            packet._Stream.Write7BitInt(page);
            return packet;
        }

        /// <summary>
        /// The field order is board, thread, page; swapping arguments would send a thread number
        /// where a board number is read.
        /// </summary>
        internal static CmsgTavernBoardMessage RequestThread(int boardID, int threadID, int page)
        {
            var packet = new CmsgTavernBoardMessage(ESocialBulletinMsgType.Cmsg_ThreadContents_Request);
            packet._Stream.Write7BitInt(boardID);
            packet._Stream.Write7BitInt(threadID);
            packet._Stream.Write7BitInt(page);
            return packet;
        }

        /// <summary>
        /// A new thread sends the board ID, then the title, then the body text.
        /// </summary>
        internal static CmsgTavernBoardMessage CreateThread(int boardID, string title, string text)
        {
            var packet = new CmsgTavernBoardMessage(ESocialBulletinMsgType.Cmsg_CreateThread_Request);
            packet._Stream.Write7BitInt(boardID);
            packet._Stream.WriteAsciiPrefix(title);
            packet._Stream.WriteAsciiPrefix(text);
            return packet;
        }

        internal static CmsgTavernBoardMessage CreatePost(int boardID, int threadID, string text)
        {
            var packet = new CmsgTavernBoardMessage(ESocialBulletinMsgType.Cmsg_CreatePost_Request);
            packet._Stream.Write7BitInt(boardID);
            packet._Stream.Write7BitInt(threadID);
            packet._Stream.WriteAsciiPrefix(text);
            return packet;
        }

        /// <summary>
        /// An edit sends the full path to the post (board, thread and post IDs), then the new text
        /// and then the edit reason.
        /// </summary>
        internal static CmsgTavernBoardMessage EditPost(int boardID, int threadID, int postID, string replacementText, string editReason)
        {
            var packet = new CmsgTavernBoardMessage(ESocialBulletinMsgType.Cmsg_EditPost_Request);
            packet._Stream.Write7BitInt(boardID);
            packet._Stream.Write7BitInt(threadID);
            packet._Stream.Write7BitInt(postID);
            packet._Stream.WriteAsciiPrefix(replacementText);
            packet._Stream.WriteAsciiPrefix(editReason);
            return packet;
        }

        /// <summary>
        /// Deleting a thread needs only the board and thread IDs; DeletePost below adds the post
        /// ID.
        /// </summary>
        internal static CmsgTavernBoardMessage DeleteThread(int boardID, int threadID)
        {
            var packet = new CmsgTavernBoardMessage(ESocialBulletinMsgType.Cmsg_DeleteThread_Request);
            packet._Stream.Write7BitInt(boardID);
            packet._Stream.Write7BitInt(threadID);
            return packet;
        }

        internal static CmsgTavernBoardMessage DeletePost(int boardID, int threadID, int postID)
        {
            var packet = new CmsgTavernBoardMessage(ESocialBulletinMsgType.Cmsg_DeletePost_Request);
            packet._Stream.Write7BitInt(boardID);
            packet._Stream.Write7BitInt(threadID);
            packet._Stream.Write7BitInt(postID);
            return packet;
        }
    }
}
