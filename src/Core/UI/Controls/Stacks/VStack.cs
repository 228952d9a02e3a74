/*
 * Vertical stack: the stacked dimension is height and the secondary dimension is width, so
 * children run top to bottom. Padding is set only when given.
 */
namespace BELRIRA.Core.UI.Controls.Stacks
{
    using Core.UI;
    using Microsoft.Xna.Framework;

    class VStack : AStack
    {
        public VStack(int width, int height, int? padding = null, params AControl[] children)
            : base(width, height, children)
        {
            if (padding != null) SetPadding(padding.Value);
        }

        protected override void SetStackedDimension(AControl c, int value) { c.Height = value; }
        protected override int GetStackedDimension(AControl c) { return c.Height; }
        protected override int GetSecondaryDimension(AControl c) { return c.Width; }

        /// <summary>
        /// Arguments are swapped: x is the cross position and y is the position along the stack.
        /// </summary>
        protected override void SetPosition(AControl c, int x0, int x1) { c.Position = new Point(x1, x0); }
        /// <summary>
        /// Spacers take their height from the layout share and their width from the stack's width.
        /// </summary>
        protected override void SetSpacerSize(AControl c, int x0, int x1) { c.Width = x1; c.Height = x0; }
    }
}
