/*
 * Draws a resizable tooltip background from the shared UI texture atlas as a below-layer child, so
 * it sits behind its parent's other content. Create sizes it to the parent, and each Update copies
 * the parent's width and height again before the base update runs.
 */
using BELRIRA.Assets;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;

namespace BELRIRA.Legacy.Client.UI.Gizmos
{
    internal class UiGizmoToolTipBg : ResizePic
    {
        internal static UiGizmoToolTipBg Create(AControl parent)
        {
            var child = parent.ChildAdd(new UiGizmoToolTipBg(parent.Width, parent.Height));
            child.Layer = UILayer.Below;
            return child;
        }


        internal UiGizmoToolTipBg(int w, int h)
            : base(w, h, BelriraTexture.FromFile("Common\\Textures\\ui.png").GNLTA("resizable-tooltip", 9))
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
