/*
 * Builds one fixed-size panel showing a staff account note. The top line has the note type and the
 * creation date. The second line has the author and, only when the note was edited, the
 * modification date. A scrollable text list fills the rest with the comment.
 */
using BELRIRA.Assets;
using BELRIRA.Core.Display;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.UI.Social;

namespace BELRIRA.Legacy.Client.UI.Windows
{
    internal class UiWindowAccountNote : Frame
    {
        internal readonly long NoteID;

        internal UiWindowAccountNote(int width, int height, EAccountAction noteType, string value, string comment, System.DateTime created, System.DateTime modified, string addedBy)
          : base(width, height, null, null)
        {
            // The ID is derived only from the creation time, so two notes created at the same
            // instant get the same ID.
            NoteID = created.ToBinary();

            HueFill = Colors.White;
            HueEdge = Colors.GreyLighter;
            BevelAmount = 127;

            // Note title label
            ChildAdd<Label>(2, 3, new Label(width, 8, Html.Left + Html.SpanSmall222 + noteType.ToString(), true));

            // Label strings line 1
            ChildAdd<Label>(Width - 160 - 2, 3,
                new Label(160, 8, Html.Right + Html.SpanSmall222 + created.ToString(Html.DateTimeMMDDYYHMMTT), false));

            // Label strings line 2 (left)
            ChildAdd<Label>(2, 10,
                new Label(width, 8, Html.Left + Html.SpanSmall666 + GlobalLang.NoteAddedBy() + addedBy, true));

            // The "last modified" label appears only when the modified time differs from the
            // created time down to the tick.
            if (created.Ticks != modified.Ticks)
            {
                ChildAdd<Label>(Width - 160 - 2, 10,
                    new Label(160, 8, Html.Right + Html.SpanSmall666 + GlobalLang.NoteLastMod() + modified.ToString(Html.DateTimeMMDDYYHMMTT), false));
            }

            // The list starts at y 17, below both label lines, and takes the remaining height
            // minus margins.
            ChildAdd<UiListText>(1, 17, new UiListText(width - 3, height - 19));
            (ChildLast as UiListText).AddEntry(comment);
            (ChildLast as UiListText).Scroll.ScrollValue = 0;
        }
    }
}
