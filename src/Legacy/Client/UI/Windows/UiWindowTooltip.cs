/*
 * Shows a small auto-sized tooltip that moves to stay on screen. Show adds it to the root UI at
 * (xRight, y), or returns null for an empty caption, and Initialize puts a background gizmo behind
 * it. Setting Caption flags a rebuild; the next Update replaces the label, sizes the window to it
 * and moves the window left or up when it would run off the screen. UiWindowToolTipBuff takes its
 * caption from a buff's tooltip text.
 */
using BELRIRA.Assets;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Legacy.Client.UI.Gizmos;
using BELRIRA.Legacy.Entities.Buffs;

namespace BELRIRA.Legacy.Client.UI.Windows
{
    internal class UiWindowToolTip : AControl
    {
        internal static UiWindowToolTip Show(string caption, int xRight, int xLeftAlternate, int y)
        {
            if (string.IsNullOrEmpty(caption))
                return null;

            return CoreBusServices.Get<UserInterface>().ChildAdd(xRight, y, new UiWindowToolTip(xLeftAlternate, y) { Caption = caption });
        }


        private readonly int _xLeftAlternate;
        private readonly int _yBtmAlternate;
        protected bool _MustUpdate;


        /// <summary>
        /// The alternates are the edges used when the window has to move; Show passes its own y as
        /// the bottom alternate. A persistent tooltip is modal and closes on a click outside it.
        /// </summary>
        protected UiWindowToolTip(int xLeftAlternate, int yBtmAlternate, bool isPersistent = false)
        {
            _xLeftAlternate = xLeftAlternate;
            _yBtmAlternate = yBtmAlternate;
            Layer = UILayer.Top;
            DrawShadow = true;
            if (isPersistent)
            {
                IsModal = true;
                WillCloseOnOutsideClicksIfModal = true;
            }
            _MustUpdate = true;
        }

        internal override void Initialize()
        {
            base.Initialize();

            UiGizmoToolTipBg.Create(this);
        }


        private string _Caption;
        protected string Caption
        {
            get { return _Caption; }
            set
            {
                if (_Caption != value)
                {
                    _Caption = value;
                    _MustUpdate = true;
                }
            }
        }
        /// <summary>
        /// Rebuilds only after a caption change: old labels are disposed, a 120-wide label goes at
        /// (4,4), and the window takes the last child's extent plus 4 on the right and 2 below. If
        /// the right edge passes the screen width, the right edge is moved to _xLeftAlternate; if
        /// the bottom passes the screen height, the bottom is moved to _yBtmAlternate.
        /// </summary>
        internal override void Update(double totalSeconds, double frameSeconds)
        {
            if (_MustUpdate)
            {
                _MustUpdate = false;
                if (!string.IsNullOrEmpty(_Caption))
                {
                    foreach (var child in Children)
                        if (child is Label)
                            child.Dispose();
                    ChildAdd(4, 4, new Label(120, 10, Html.Build(Html.SpanDefaultFff, _Caption), true) { DrawTextShadow = true });
                }

                Width = ChildLast.Right + 4;
                Height = ChildLast.Bottom + 2;
            }

            if (ScreenX + Width > UserInterface.Width)
                Position = new Microsoft.Xna.Framework.Point(_xLeftAlternate - Width, Y);
            if (ScreenY + Height > UserInterface.Height)
                Position = new Microsoft.Xna.Framework.Point(X, _yBtmAlternate - Height);
            base.Update(totalSeconds, frameSeconds);
        }
    }

    internal class UiWindowToolTipBuff : UiWindowToolTip
    {
        internal static UiWindowToolTipBuff Show(ABuff buff, int xRight, int xLeftAlternate, int y)
        {
            return CoreBusServices.Get<UserInterface>().ChildAdd(xRight, y, new UiWindowToolTipBuff(buff, xLeftAlternate, y) );
        }


        private readonly ABuff _Buff;
        /// <summary>
        /// The caption is set in the constructor, so the first Update already builds the label.
        /// </summary>
        private UiWindowToolTipBuff(ABuff buff, int xLeftAlternate, int yBtmAlternate)
            : base(xLeftAlternate, yBtmAlternate, false)
        {
            _Buff = buff;
            UpdateTooltip();
        }

        /// <summary>
        /// Regenerates the caption for the local player, which is null when no ClientState is
        /// registered; text that has not changed does not trigger a rebuild.
        /// </summary>
        public void UpdateTooltip()
        {
            var myPlayer = CoreBusServices.Get<ClientState>()?.GetPlayer();
            Caption = _Buff.GenerateToolTipText(myPlayer);
        }
    }
}
