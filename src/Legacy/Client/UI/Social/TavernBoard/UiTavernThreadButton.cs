/*
 * Draws one tavern-board thread as a button showing its name, its post count and, when known, the
 * time and author of the last reply. Initialize builds the labels from the values captured by the
 * constructor. Draw shifts the children down one pixel while the left button is held and restores
 * them afterwards.
 */
using System;

using Microsoft.Xna.Framework;

using BELRIRA.Assets;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;

using Controls = BELRIRA.Legacy.Client.UI.Controls;

namespace BELRIRA.Legacy.Client.UI.Social.TavernBoard
{
	internal class UiTavernThreadButton : Button
	{
		private readonly String _Name;
		private readonly Int32 _ReplyCount;
		private readonly DateTime _LastPostTime;
		private readonly String _LastAuthorName;

		/// <summary>
		/// Height depends on the high-resolution setting: 27 pixels there, 24 otherwise.
		/// </summary>
		internal static Int32 BtnHeight => Settings.IsHiResMode ? 27 : 24;

		internal UiTavernThreadButton(Int32 width, Int32 id, String threadName, Int32 replyCount, DateTime lastPostTime, String lastAuthorName)
			: base(width, UiTavernThreadButton.BtnHeight, String.Empty)
		{
			this.ID = id;
			this._Name = threadName;
			this._ReplyCount = replyCount;
			this._LastPostTime = lastPostTime;
			this._LastAuthorName = lastAuthorName;
		}
		internal override void Initialize()
		{
			base.Initialize();

			this.BevelAmount = 129;
			this.HueEdge = Colors.UiNeutralLightBlue;
			this.HueFill = Colors.UiNeutralLightBlue;

			this.ChildAdd<Label>(4, 4, new Label(this.Width - 8, 10, Html.SpanLarge000 + this._Name, true));

			// DateTime.MinValue marks a thread with no known last post, and then this label is
			// left out.
			if (this._LastPostTime > DateTime.MinValue)
			{
				// The author part is dropped when the name is null or empty, leaving "Last Reply"
				// followed by the date. The label is right-aligned so it shares the bottom row
				// with the left-hand post count.
				this.ChildAdd<Label>(4, 0, new Label(this.Width - 8, 8, Html.Build(Html.Right, Html.SpanDefault000, "Last Reply ", (String.IsNullOrEmpty(this._LastAuthorName) ? String.Empty : "by " + this._LastAuthorName), " ", UiTavernDateFormatter.Format(this._LastPostTime))));
				// Moves the just-added label to the bottom edge: on a 24-pixel button, a label 8
				// pixels high lands at y = 24 − 8 − 1 = 15.
				this.ChildLast.Position = new Point(this.ChildLast.X, this.Height - this.ChildLast.Height - 1);
			}

			this.ChildAdd<Label>(4, 0, new Label(this.Width - 8, 8, Html.Build(Html.SpanDefault000, "Posts: " + this._ReplyCount)));
			this.ChildLast.Position = new Point(this.ChildLast.X, this.Height - this.ChildLast.Height - 1);
		}

		internal override void Draw(IUIDisplayBatch batch, Point position, Double totalSeconds)
		{
			// Children move down for this draw only and move back after it, so the pressed look
			// never changes their stored layout.
			if (this.IsMouseDown(MouseButton.Left, true))
				foreach (AControl c in this.Children)
					c.Position = new Point(c.X, c.Y + 1);

			base.Draw(batch, position, totalSeconds);

			if (this.IsMouseDown(MouseButton.Left, true))
				foreach (AControl c in this.Children)
					c.Position = new Point(c.X, c.Y - 1);
		}
	}
}
