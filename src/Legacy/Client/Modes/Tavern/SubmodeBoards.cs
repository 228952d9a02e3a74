/*
 * Runs the tavern's bulletin-board submode. The constructor adds the boards view to the user
 * interface, and Dispose disposes it. ReceiveMessage reads a kind byte from each board packet and
 * hands the rest of the reader to the matching view method, or shows a message box on cancel. The
 * remaining methods are called by the view: each builds one board packet (list, index page,
 * thread, post, edit or delete) and sends it, or asks the tavern to go back to the chatroom.
 */
using BELRIRA.Core;
using BELRIRA.Core.Network;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Core.Utilities;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.UI;
using BELRIRA.Legacy.Client.UI.Views;
using BELRIRA.Packets;
using BELRIRA.Packets.Tavern;

namespace BELRIRA.Legacy.Client.Modes.Tavern
{
	internal class SubmodeBoards : ATavernSubmode
	{
        private readonly UiViewTavernBoards _View;

        internal SubmodeBoards(ModeTavern tavern) : base(tavern)
        {
            // The view is given this submode so its controls can call the request methods below.
            this._View = CoreBusServices.Get<UserInterface>(true).ChildAdd<UiViewTavernBoards>(new UiViewTavernBoards(this));
        }

        internal override void Initialize()
        {
        }

        internal override void Dispose()
        {
            this._View.Dispose();
        }

        internal override void Update(double totalSeconds, double frameSeconds)
        {
        }

        internal void ReceiveMessage(SmsgTavernBoardMessage p)
        {
            // The first byte selects the message kind. Each view method keeps reading the same
            // reader from where this read stopped.
            var msgType = (ESocialBulletinMsgType)p.Reader.ReadByte();

            switch (msgType)
            {
                case ESocialBulletinMsgType.Smsg_BoardList_Response:
                    {
                        this._View.ReceiveBoardList(p.Reader);
                    }
                    break;
                case ESocialBulletinMsgType.Smsg_BoardIndex_Response:
                    {
                        this._View.ReceiveBoardIndex(p.Reader);
                    }
                    break;
                case ESocialBulletinMsgType.Smsg_ThreadContents_Response:
                    {
                        this._View.ReceiveThreadContents(p.Reader);
                    }
                    break;
                case ESocialBulletinMsgType.Smsg_Cancel:
                    {
                        var isFatal = p.Reader.ReadBool();
                        var reason = p.Reader.ReadAsciiPrefix();
                        // On OK, a fatal cancel returns to the chatroom and a non-fatal one
                        // requests the board list again.
                        MsgboxAction msgbox = isFatal ? this.SmsgCancel_Fatal_OnClickOK : (MsgboxAction)this.SmsgCancel_OnClickOK;
                        Msgbox.Show(reason, new MsgboxBtnDef((string)AutoLocalizeNumbers.Localize(69), msgbox));
                    }
                    break;

                // These request kinds are received and ignored. Kinds not listed also fall through
                // the switch and do nothing.
                case ESocialBulletinMsgType.Cmsg_BoardIndex_Request:
                case ESocialBulletinMsgType.Cmsg_ThreadContents_Request:
                    break;
            }
        }


        #region Methods that Boards UI can use

        /// <summary>
        /// Requests a Board index from the server.
        /// If the requested index is out of bounds, it will clamp it to the nearest.
        /// </summary>
        /// <param name="boardID">Confirms target board</param>
        /// <param name="page">Which page of the board index to return. Clamps to 0 if less than 0.</param>
        internal void BoardList_RequestBoard(int boardID, int page = 0)
        {
            if (page < 0)
            {
                page = 0;
            }

            CoreBusServices.Get<ClientPacketHandlers>(true).Send(CmsgTavernBoardMessage.RequestBoardIndex(boardID, page));
        }

        internal void BoardList_Exit()
        {
            this.Tavern.RequestSubmodeChatroom();
        }

        #endregion

        #region Methods that Board Index UI can use

        internal void BoardIndex_RequestList()
        {
            CoreBusServices.Get<ClientPacketHandlers>(true).Send(CmsgTavernBoardMessage.RequestBoardList());
        }

        internal void BoardIndex_RequestSpecificPage(int boardID, int pageIndex)
        {
            CoreBusServices.Get<ClientPacketHandlers>(true).Send(CmsgTavernBoardMessage.RequestBoardIndex(boardID, pageIndex));
        }

        /// <summary>
        /// The page never goes below 0. Example: current page 3 requests 2, and current page 0
        /// requests 0 again.
        /// </summary>
        internal void BoardIndex_RequestPrevPage(int boardID, int currentPage)
        {
            if (currentPage > 0)
            {
                currentPage--;
            }

            CoreBusServices.Get<ClientPacketHandlers>(true).Send(CmsgTavernBoardMessage.RequestBoardIndex(boardID, currentPage));
        }

        internal void BoardIndex_RequestNextPage(int boardID, int currentPage)
        {
            // Clamping the value to max page is left for the server.
            currentPage++;
            CoreBusServices.Get<ClientPacketHandlers>(true).Send(CmsgTavernBoardMessage.RequestBoardIndex(boardID, currentPage));
        }

        /// <summary>
        /// Sends a request to the server for a specific board thread
        /// </summary>
        /// <param name="boardID">Target board</param>
        /// <param name="threadID">Target thread</param>
        /// <param name="page">Which page of the thread. If page is 8191 or more, the last page will always be returned. If page is less than 0, will set to 0.</param>
        internal void BoardIndex_RequestThread(int boardID, int threadID, int page = 8191)
        {
            if (page < 0)
            {
                page = 0;
            }

            CoreBusServices.Get<ClientPacketHandlers>(true).Send(CmsgTavernBoardMessage.RequestThread(boardID, threadID, page));
        }

        internal void BoardIndex_CreateThread(int boardID, string title, string text)
        {
            CoreBusServices.Get<ClientPacketHandlers>(true).Send(CmsgTavernBoardMessage.CreateThread(boardID, title, text));
        }

        #endregion

        #region Methods that Thread UI can use
        /// <summary>
        /// Requests the creation of a post in the current thread
        /// </summary>
        internal void ThreadContents_Reply(int boardID, int threadID, string text)
        {
            CoreBusServices.Get<ClientPacketHandlers>(true).Send(CmsgTavernBoardMessage.CreatePost(boardID, threadID, text));
        }

        internal void ThreadContents_DeleteThread(int boardID, int threadID)
        {
            CoreBusServices.Get<ClientPacketHandlers>(true).Send(CmsgTavernBoardMessage.DeleteThread(boardID, threadID));
        }

        internal void ThreadContents_EditPost(int boardID, int threadID, int postID, string editedText)
        {
            // The last EditPost argument is always an empty string when called from here.
            CoreBusServices.Get<ClientPacketHandlers>(true).Send(CmsgTavernBoardMessage.EditPost(boardID, threadID, postID, editedText, string.Empty));
        }

        internal void ThreadContents_DeletePost(int boardID, int threadID, int postID)
        {
            CoreBusServices.Get<ClientPacketHandlers>(true).Send(CmsgTavernBoardMessage.DeletePost(boardID, threadID, postID));
        }

        #endregion

        /// <summary>
        /// After a non-fatal cancel, OK requests the board list again.
        /// </summary>
        private void SmsgCancel_OnClickOK(AMsgbox msgbox)
        {
            CoreBusServices.Get<ClientPacketHandlers>(true).Send(CmsgTavernBoardMessage.RequestBoardList());
        }

        /// <summary>
        /// After a fatal cancel, OK leaves the boards for the chatroom.
        /// </summary>
        private void SmsgCancel_Fatal_OnClickOK(AMsgbox msgbox)
        {
            this.Tavern.RequestSubmodeChatroom();
        }
	}
}
