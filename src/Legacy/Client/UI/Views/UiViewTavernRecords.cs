/*
 * The tavern's Hall of Records (SubmodeRecords), two screens built from the server's packets.
 *
 * The index (Smsg_RecordIndex) carries, after the message type, a format version and a count as
 * 7-bit ints, then that many RecordDefinition (read with that version). The index screen lists
 * them by OrderIndex, each a button showing the record's name and description; a record's id is
 * its place in the index as sent, and a click asks SubmodeRecords for that record's list. Back goes
 * to the tavern.
 *
 * A list page (Smsg_RecordListPage) carries the record's id, the page and the count of entries as
 * 7-bit ints, then each entry: its rank (7-bit int), the character's name (ASCII, length first),
 * when the record was set (DateTime binary, a long) and, for a speed run, the run's time in
 * seconds (a float sent as its bits, a uint, as SmsgSpeedRunData does). The list screen shows them
 * in a table under the record's name; Back returns to the index.
 */
using System;
using System.Linq;
using BELRIRA.Assets;
using BELRIRA.Core.Extensions;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Client.Modes.Tavern;
using BELRIRA.Legacy.Client.UI.Social.TavernBoard;
using BELRIRA.Legacy.Systems.Social.Records;

namespace BELRIRA.Legacy.Client.UI.Views
{
	internal class UiViewTavernRecords : UiAScreen
	{
		private readonly SubmodeRecords _Owner;

		/// <summary>
		/// The records of the last index, in the order sent: the id of a record is its place.
		/// </summary>
		internal RecordDefinition[] Records { get; private set; } = new RecordDefinition[0];

		/// <summary>
		/// The record whose list is shown, or -1 on the index.
		/// </summary>
		internal int ShownRecordID { get; private set; } = -1;

		internal UiLegacyTable<TableRow> List { get; private set; }

		internal override bool IsHiRes => true;

		internal UiViewTavernRecords(SubmodeRecords owner) : base(Colors.UiNeutralLightBlue, null)
		{
			_Owner = owner;
		}

		internal void Index_ReceivePacket(PacketReader reader)
		{
			int version = reader.Read7BitInt();
			Records = new RecordDefinition[reader.Read7BitInt()];
			for (int i = 0; i < Records.Length; i++)
				Records[i] = RecordDefinition.Deserialize(reader, version);

			ShownRecordID = -1;
			List = null;
			var bounds = StartNewScreen("HALL OF RECORDS", "<Tavern", c => _Owner.Index_Back());
			var buttons = ChildAdd(bounds.X, bounds.Y, new ContainerScrollable(bounds.Width, bounds.Height, Colors.EdgeBlack, Colors.WhiteOff));

			foreach (int id in Enumerable.Range(0, Records.Length).OrderBy(i => Records[i].OrderIndex))
			{
				RecordDefinition record = Records[id];
				buttons.AddContainerItem(new Button(buttons.WidthForItems, UiTavernBoardButton.BtnHeight,
					Html.Build(Html.SpanLarge000, record.Name, "<br/>", Html.SpanSmall222, record.Description),
					c => _Owner.Index_RequestRecordList(c.ID))
				{
					ID = id,
					BevelAmount = 129,
					HueEdge = Colors.UiNeutralLightBlue,
					HueFill = Colors.UiNeutralLightBlue
				});
			}
		}

		internal void List_ReceivePacket(PacketReader reader)
		{
			int id = reader.Read7BitInt();
			reader.Read7BitInt(); // the page: SubmodeRecords asks for the first only
			int count = reader.Read7BitInt();
			RecordDefinition record = id >= 0 && id < Records.Length ? Records[id] : null;
			bool isSpeedRun = record?.IsSpeedRun ?? false;

			ShownRecordID = id;
			var bounds = StartNewScreen(record?.Name ?? "RECORDS", "<Records", c => _Owner.List_Back());
			List = ChildAdd(bounds.X, bounds.Y, new UiLegacyTable<TableRow>(bounds.Width, bounds.Height, isSpeedRun ? 4 : 3));
			if (isSpeedRun)
			{
				List.SetColumnWidths(8, 42, 25, 25);
				List.SetHeader(new TableRow("#", "Name", "Time", "Set"));
			}
			else
			{
				List.SetColumnWidths(8, 62, 30);
				List.SetHeader(new TableRow("#", "Name", "Set"));
			}

			for (int i = 0; i < count; i++)
			{
				string rank = reader.Read7BitInt().ToString();
				string name = reader.ReadAsciiPrefix();
				string set = DateTime.FromBinary(reader.ReadLong()).ToLocalTime().ToString("d");
				if (isSpeedRun)
				{
					TimeSpan time = TimeSpan.FromSeconds(reader.ReadUInt().ConvertToFloat());
					List.AddRow(new TableRow(rank, name, $"{(int)time.TotalHours}:{time.Minutes:D2}:{time.Seconds:D2}", set));
				}
				else
				{
					List.AddRow(new TableRow(rank, name, set));
				}
			}
		}
	}
}
