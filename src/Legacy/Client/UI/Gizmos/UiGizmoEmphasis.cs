/*
 * Draws a resizable emphasis frame from the shared UI texture atlas as a top-layer child that
 * follows its parent's size. Create attaches it at the parent's current size, and each Update
 * copies the parent's width and height before the base update runs.
 */
using BELRIRA.Assets;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;

namespace BELRIRA.Legacy.Client.UI.Gizmos
{
    internal class UiGizmoEmphasis : ResizePic
    {
        internal static UiGizmoEmphasis Create(AControl parent)
        {
            return parent.ChildAdd(new UiGizmoEmphasis(parent.Width, parent.Height) { Layer = UILayer.Top });
        }


        internal UiGizmoEmphasis(int w, int h)
            : base(w, h, BelriraTexture.FromFile("Common\\Textures\\ui.png").GNLTA("resizable-emphasis", 9))
        { }

        internal override void Update(double totalSeconds, double frameSeconds)
        {
            if (Parent != null)
            {
                Width = Parent.Width;
                Height = Parent.Height;
            }
            base.Update(totalSeconds, frameSeconds);
        }
    }
}
