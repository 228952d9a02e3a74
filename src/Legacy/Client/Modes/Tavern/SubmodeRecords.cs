/*
 * Shows tavern records: the view is added on construction and removed in Dispose. ReceiveMessage
 * routes server record packets to the index or list page, and the back actions return to records
 * or to the chatroom.
 */
using System;
using BELRIRA.Core;
using BELRIRA.Core.UI;
using BELRIRA.Legacy.Client.UI.Views;
using BELRIRA.Packets.Tavern;

namespace BELRIRA.Legacy.Client.Modes.Tavern
{
	internal class SubmodeRecords : ATavernSubmode
	{
		private readonly UiViewTavernRecords _View;

		internal SubmodeRecords(ModeTavern tavern) : base(tavern)
		{
			_View = CoreBusServices.Get<UserInterface>().ChildAdd(new UiViewTavernRecords(this));
		}

		internal override void Initialize() { }

		internal override void Dispose()
		{
			_View.Dispose();
		}

		internal override void Update(double totalSeconds, double frameSeconds)
		{
		}

		internal void ReceiveMessage(SmsgTavernRecordsMessage p)
		{
			// The first byte of each packet picks its kind, and any unknown kind drops the player
			// back to the chatroom.
			switch ((Assets.Constants.ESocialRecordsMsgType)p.Reader.ReadByte())
			{
				case Assets.Constants.ESocialRecordsMsgType.Smsg_RecordIndex:
					_View.Index_ReceivePacket(p.Reader);
					break;

				case Assets.Constants.ESocialRecordsMsgType.Smsg_RecordListPage:
					_View.List_ReceivePacket(p.Reader);
					break;

				default:
					Exit();
					break;
			}
		}

		internal void Exit()
		{
			Tavern!.RequestSubmodeChatroom();
		}

		// Handlers for out-going requests:

		internal void Index_RequestRecordList(Int32 id)
		{
			CoreBusServices.Get<ClientPacketHandlers>().Send(CmsgTavernRecordsMessage.RequestRecordList(id, 0));
		}

		internal void Index_Back()
		{
			Exit();
		}

		internal void List_Back()
		{
			// Asks the tavern for the records submode again rather than the chatroom, so backing
			// out of a list stays within records.
			Tavern!.RequestSubmodeRecords();
		}

	}
}
