/*
 * Draws one clickable row in a tavern message board list: a bevelled button with the board name,
 * its post count, an optional last-post age and an optional description. The constructor settles
 * the layout, and Draw only moves the children while the left mouse button is held.
 */
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;

namespace BELRIRA.Legacy.Client.UI.Social.TavernBoard
{
    internal class UiTavernBoardButton : Button
    {
        /// <summary>
        /// The row height before any description is added is 27 pixels in hi-res mode and 24
        /// otherwise.
        /// </summary>
        internal static int BtnHeight { get { return Settings.IsHiResMode ? 27 : 24; } }

        internal UiTavernBoardButton(int width, int id, string boardName, string description, int postCount, System.DateTime lastPostTime)
            : base(width, BtnHeight)
        {
            ID = id;
            BevelAmount = 129;
            HueEdge = Colors.UiNeutralLightBlue;
            HueFill = Colors.UiNeutralLightBlue;

            // The name and the post count are both placed at (4, 4), and the count is
            // right-aligned on that same row.
            ChildAdd(4, 4, new Label(Width - 8, 10, Html.Build(Html.SpanLarge000, boardName)));
            ChildAdd(4, 4, new Label(Width - 8, 10, Html.Build(Html.Right, Html.SpanDefault000, postCount)));

            // A time equal to DateTime.MinValue means there is no last post, so the label is
            // skipped.
            if (lastPostTime > System.DateTime.MinValue)
            {
                ChildAdd(4, 0, new Label(Width - 8, 10, Html.Build(Html.Right, Html.SpanDefault000, "Last Post ", UiTavernDateFormatter.Format(lastPostTime))));
                ChildLast.Position = new Point(ChildLast.X, Height - ChildLast.Height - 1);
            }

            if (!string.IsNullOrEmpty(description))
            {
                ChildAdd(4, 0, new Label(Width - 80, 10, Html.Build(Html.SpanSmall222, description)));
                ChildLast.Position = new Point(ChildLast.X, Height - ChildLast.Height);

                // The description is placed so its bottom meets the current height, and then the
                // row grows 2 pixels past it.
                Height = ChildLast.Bottom + 2;
            }
        }

        internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
        {
            bool mouseDown = IsMouseDown(MouseButton.Left);

            // Every child moves down 1 pixel to give a pressed look and moves back after drawing,
            // so the stored layout is the same between draws.
            if (mouseDown)
                foreach (AControl control in Children)
                    control.Position = new Point(control.X, control.Y + 1);

            base.Draw(batch, position, totalSeconds);

            if (mouseDown)
                foreach (AControl control in Children)
                    control.Position = new Point(control.X, control.Y - 1);
        }
    }
}
