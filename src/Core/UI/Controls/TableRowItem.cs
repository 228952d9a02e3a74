/*
 * Represents one table row of an item listing, with cells for a name and a buy price plus a count,
 * or a name and a sell price, and carries the item's ID and a disabled flag that turns the row's
 * hue red.
 */
using Microsoft.Xna.Framework;

using BELRIRA.Assets;
using BELRIRA.Core.Audio;
using BELRIRA.Core.IO;
using BELRIRA.Core.Communication.Packets;
using BELRIRA.Core.Input;
using BELRIRA.Core.Utilities;

namespace BELRIRA.Core.UI.Controls
{
    internal class TableRowItem : TableRow
    {
        internal readonly bool IsDisabled;
        internal readonly int ID;

        /// <summary>
        /// Builds an empty row with no cells, leaving ID at 0 and IsDisabled false.
        /// </summary>
        internal TableRowItem() : base(new string[0])
        {
            Cells = new string[0];
        }

        internal TableRowItem(int id, bool isDisabled, string name, string buyAt, string count) : base(new[] { name, buyAt, count })
        {
            this.ID = id;
            this.IsDisabled = isDisabled;
        }

        internal TableRowItem(int id, bool isDisabled, string name, string sellAt) : base(new[] { name, sellAt })
        {
            this.ID = id;
            this.IsDisabled = isDisabled;
        }

        /// <summary>
        /// Only a disabled row overrides the hue; otherwise the incoming value is left untouched.
        /// </summary>
        protected override void DoHue(ref Color? hue)
        {
            if (this.IsDisabled)
            {
                hue = Colors.CancelRed;
            }
        }
    }
}
