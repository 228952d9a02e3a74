/*
 * Draws a vertical scroll bar along the right edge of its parent and moves an IScrollable's
 * ScrollValue in response to the mouse. Each Update re-fits the bar to the parent's size and,
 * while an arrow button is held, steps the contents through DoScroll. Draw and MouseDown both call
 * GetGrabberVars, so the grabber is drawn and hit-tested from the same geometry. A left press on
 * the grabber records a starting point, and MouseOver then converts vertical mouse travel into
 * content offset until MouseUp clears the state. An optional lock toggle at the top shifts the up
 * button down by the lock's height.
 */
using Microsoft.Xna.Framework;
using System.Diagnostics.CodeAnalysis;
using BELRIRA.Assets;
using BELRIRA.Core.UI.Interfaces;
using BELRIRA.Core.Input;

namespace BELRIRA.Core.UI.Controls
{
    [SuppressMessage("Readability", "CA1707", Justification = "API consistency")]
    internal class ScrollBar : AControl, IScrollBar
    {
        /// <summary>
        /// Each texture is looked up in Initialize by appending a fixed suffix to _TextureUvName,
        /// so all of them are null until Initialize has run.
        /// </summary>
        private IBelriraTexture _TextureLockOff;
        private IBelriraTexture _TextureLockOn;
        private IBelriraTexture _TextureBtnUpUp;
        private IBelriraTexture _TextureBtnUpDown;
        private IBelriraTexture _TextureBtnDownUp;
        private IBelriraTexture _TextureBtnDownDown;
        private IBelriraTexture _TextureGrabTop;
        private IBelriraTexture _TextureGrabMid;
        private IBelriraTexture _TextureGrabBtm;
        private IBelriraTexture _TextureBackground;

        private readonly string _TexturePath;
        private readonly string _TextureUvName;

        private readonly IScrollable _Contents;
        private readonly bool _AllowLock;
        /// <summary>
        /// The button sizes match the bar's Width in each mode (9 in hi-res, 7 otherwise), so the
        /// buttons span the bar's full width.
        /// </summary>
        private Vector2 BtnSize = (Settings.IsHiResMode ? new Vector2(9, 9) : new Vector2(7, 7));
        private Vector2 BtnLockSize = (Settings.IsHiResMode ? new Vector2(9, 14) : new Vector2(7, 12));

        private readonly int _RightOffset;
        private readonly int _TopOffset;
        private readonly int _BottomOffset;

        /// <summary>
        /// Only one press target is tracked at a time, and MouseUp always returns the state to
        /// None.
        /// </summary>
        private enum MouseState
        {
            None,
            DownOnBtnUp,
            DownOnBtnDn,
            DownOnGrabber,
        }
        private MouseState _MouseState;
        /// <summary>
        /// Seconds the current arrow button has been held; MouseDown resets it to 0 so that
        /// DoScroll's first call steps at once.
        /// </summary>
        private float _ScrollTime;
        private bool _IsScrollLocked;

        internal override bool HandlesMouseInput { get { return true; } }

        /// <summary>
        /// Captured at the moment the grabber is pressed; MouseOver measures every later move
        /// against this snapshot rather than against the previous frame.
        /// </summary>
        private int _MouseDownOnGrabberOriginalGrabberY;
        private int _MouseDownOnGrabberOriginalContentY;
        private float _MouseDownOnGrabberContentPixelsPerGrabberPixel;

        private int _ScrollDelta = 8;
        public int ScrollDelta { get { return _ScrollDelta; } set { _ScrollDelta = value; } }

        /// <summary>
        /// The scroll position lives in the contents, and the bar keeps no copy of its own.
        /// </summary>
        public int ScrollValue { get { return _Contents.ScrollValue; } set { _Contents.ScrollValue = value; } }
        public bool ScrollIsAtMax { get { return _Contents.ScrollIsAtMax; } }
        /// <summary>
        /// Also reports locked while the grabber is being dragged, so the contents read as locked
        /// during a drag even when the toggle is off.
        /// </summary>
        public bool IsScrollLocked { get { return _IsScrollLocked || IsMovingGrabber; } }
        private bool IsMovingGrabber { get { return _MouseState == MouseState.DownOnGrabber; } }

        internal ScrollBar(IScrollable scrollable, string texturePath, string textureUvName, bool allowLock, int rightOffset = 0, int topOffset = 0, int bottomOffset = 0) : base()
        {
            Width = Settings.IsHiResMode ? 9 : 7;
            _Contents = scrollable;
            _AllowLock = allowLock;
            _RightOffset = rightOffset;
            _TopOffset = topOffset;
            _BottomOffset = bottomOffset;
            _TexturePath = texturePath;
            _TextureUvName = textureUvName;
        }

        internal override void Initialize()
        {
            base.Initialize();
            var texture = BelriraTexture.FromFile(_TexturePath);
            _TextureLockOff = texture.GetNamedLocalTexture(_TextureUvName + "-lock-off");
            _TextureLockOn = texture.GetNamedLocalTexture(_TextureUvName + "-lock-on");
            _TextureBtnUpUp = texture.GetNamedLocalTexture(_TextureUvName + "-btn-up-up");
            _TextureBtnUpDown = texture.GetNamedLocalTexture(_TextureUvName + "-btn-up-down");
            _TextureBtnDownUp = texture.GetNamedLocalTexture(_TextureUvName + "-btn-down-up");
            _TextureBtnDownDown = texture.GetNamedLocalTexture(_TextureUvName + "-btn-down-down");
            _TextureGrabTop = texture.GetNamedLocalTexture(_TextureUvName + "-grab-top");
            _TextureGrabMid = texture.GetNamedLocalTexture(_TextureUvName + "-grab-mid");
            _TextureGrabBtm = texture.GetNamedLocalTexture(_TextureUvName + "-grab-btm");
            _TextureBackground = texture.GetNamedLocalTexture(_TextureUvName + "-bg");
        }


        internal override void Update(double totalSeconds, double frameSeconds)
        {
            // With no parent, the bar lays itself out against the whole UserInterface.
            int parentW = (Parent != null) ? Parent.Width : UserInterface.Width;
            int parentH = (Parent != null) ? Parent.Height : UserInterface.Height;
            // Re-fitted every frame, so parent resizes take effect without any extra call; the
            // bar's own top edge sits _TopOffset below the parent's top.
            Position = new Point(parentW - Width - _RightOffset, _TopOffset);
            Height = parentH - _TopOffset - _BottomOffset;

            // An arrow held down keeps scrolling for as long as it is pressed, even if the mouse
            // does not move.
            if (_MouseState == MouseState.DownOnBtnUp) { DoScroll(false, frameSeconds); }
            if (_MouseState == MouseState.DownOnBtnDn) { DoScroll(true, frameSeconds); }

            base.Update(totalSeconds, frameSeconds);
        }

        private void DoScroll(bool scrollDown, double frameSeconds)
        {
            // The threshold is 0.75*8/9, about 0.667 s, and the step interval is one fifth of
            // that, about 0.133 s. At 60 fps the first frame scrolls by ScrollDelta, further steps
            // come only when the held time crosses a multiple of 0.133 s, and after about 0.667 s
            // a step comes on every frame.
            float newScrollTime = _ScrollTime + (float)frameSeconds;
            if (_ScrollTime == 0f)
            {
                _Contents.ScrollValue += scrollDown ? ScrollDelta : (-ScrollDelta);
            }
            else if (_ScrollTime <= 0.75f * 8.0f / 9.0f) // start scrolling faster until we reach the max rate
            {
                // Truncated division counts how many whole intervals have passed, so a step
                // happens only on the frame where that count rises.
                if ((int)((_ScrollTime) / (0.750f * 8.0f / 9.0f / 5f)) < (int)((newScrollTime) / (0.750f * 8.0f / 9.0f / 5f)))
                {
                    _Contents.ScrollValue += scrollDown ? ScrollDelta : (-ScrollDelta);
                }
            }
            else
            {
                _Contents.ScrollValue += scrollDown ? ScrollDelta : (-ScrollDelta);
            }
            _ScrollTime = newScrollTime;
        }

        internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
        {
            // background
            batch.DrawUI(_TextureBackground, new Vector3(position.X, position.Y, 0), new Vector2(Width, Height));

            // lock
            if (_AllowLock)
            {
                // The lock graphic sits at the bar's top-left and shows the toggle's state, not
                // the drag state that IsScrollLocked also includes.
                if (_IsScrollLocked)
                {
                    batch.DrawUI(_TextureLockOn, new Vector3(position.X, position.Y, 0), BtnLockSize);
                }
                else
                {
                    batch.DrawUI(_TextureLockOff, new Vector3(position.X, position.Y, 0), BtnLockSize);
                }
            }

            // btns
            if (_MouseState == MouseState.DownOnBtnUp)
            {
                batch.DrawUI(_TextureBtnUpDown, new Vector3(position.X, position.Y, 0) + new Vector3(GetBtnUpPosition(), 0), BtnSize);
            }
            else
            {
                batch.DrawUI(_TextureBtnUpUp, new Vector3(position.X, position.Y, 0) + new Vector3(GetBtnUpPosition(), 0), BtnSize);
            }

            if (_MouseState == MouseState.DownOnBtnDn)
            {
                // The down button is anchored to the bar's bottom edge, the same spot
                // GetBtnDnPosition hit-tests.
                batch.DrawUI(_TextureBtnDownDown, new Vector3(position.X, position.Y + Height - BtnSize.Y, 0), BtnSize);
            }
            else
            {
                batch.DrawUI(_TextureBtnDownUp, new Vector3(position.X, position.Y + Height - BtnSize.Y, 0), BtnSize);
            }

            // grabber
            Rectangle scrollArea;
            Rectangle grabArea;
            float contentPixelsPerGrabberPixel;
            // Only grabArea is used here; when the contents cannot scroll, the grabber fills the
            // whole track.
            GetGrabberVars(out scrollArea, out grabArea, out contentPixelsPerGrabberPixel);

            DrawGrabber(batch, position, grabArea);

            base.Draw(batch, position, totalSeconds);
        }

        private void DrawGrabber(IUIDisplayBatch batch, Point position, Rectangle grabArea)
        {
            // The grabber is drawn darker while it is being dragged.
            Color c = IsMovingGrabber ? new Color(160, 160, 160, 255) : Color.White;
            // The grabber is drawn as 2-pixel end caps around a stretched middle, so its height
            // must be at least 4 for the middle to have a size.
            batch.DrawUI(_TextureGrabTop, new Vector3(position.X + grabArea.X, position.Y + grabArea.Y, 0),
                new Vector2(grabArea.Width, 2), hue: c);
            batch.DrawUI(_TextureGrabMid, new Vector3(position.X + grabArea.X, position.Y + grabArea.Y + 2, 0),
                new Vector2(grabArea.Width, grabArea.Height - 4), hue: c);
            batch.DrawUI(_TextureGrabBtm, new Vector3(position.X + grabArea.X, position.Y + grabArea.Y + grabArea.Height - 2, 0),
                  new Vector2(grabArea.Width, 2), hue: c);
        }

        /// <summary>
        /// Example, low-res with no lock and Height 100: scrollTop 7, scrollHeight 86. With
        /// VisibleHeight 100 and ScrollMax 300 the ratio is 0.25, giving grabHeight 21. ScrollValue
        /// 150 gives grabOffset 32, so the grabber starts at y 39, and each grabber pixel moves the
        /// content by 300/65, about 4.6 pixels. The method returns false, with the grabber covering
        /// the track, when ScrollMax is zero or less.
        /// </summary>
        private bool GetGrabberVars(out Rectangle scrollArea, out Rectangle grabArea, out float contentPixelsPerGrabberPixel)
        {
            // The minimum grab height, in pixels
            const int GRAB_MIN_H = 20;

            // Btm/top of the area that the scrollable region can scroll
            int scrollTop = (int)(BtnSize.Y + (_AllowLock ? BtnLockSize.Y : 0));
            int scrollHeight = this.Height - scrollTop - (int)(BtnSize.Y);

            scrollArea = new Rectangle(0, scrollTop, Width, scrollHeight);
            if (_Contents.ScrollMax > 0)
            {
                float visibleRatio = (float)_Contents.VisibleHeight / (float)(_Contents.ScrollMax + _Contents.VisibleHeight);
                int grabHeight = (int)(scrollHeight * visibleRatio);
                if (grabHeight < GRAB_MIN_H)
                {
                    // The minimum height is applied unless the track itself is shorter, in which
                    // case the grabber fills the track.
                    grabHeight = (scrollHeight < GRAB_MIN_H) ? scrollHeight : GRAB_MIN_H;
                }
                int grabOffset = (int)(((float)_Contents.ScrollValue / (float)_Contents.ScrollMax) * (scrollHeight - grabHeight));
                grabArea = new Rectangle(0, scrollTop + grabOffset, Width, grabHeight);
                // A ratio of 0 when the grabber fills the track means dragging leaves the scroll
                // position unchanged.
                contentPixelsPerGrabberPixel = (scrollHeight > grabHeight) ? (float)_Contents.ScrollMax / (float)(scrollHeight - grabHeight) : 0f;
                return true;
            }
            grabArea = scrollArea;
            contentPixelsPerGrabberPixel = 0f;
            return false;
        }

        /// <summary>
        /// With the lock shown, the up button starts just below it; the offsets 12 and 14 equal
        /// BtnLockSize.Y in each mode.
        /// </summary>
        private Vector2 GetBtnUpPosition() { if (_AllowLock) { return (!Settings.IsHiResMode ? new Vector2(0, 12) : new Vector2(0, 14)); } return new Vector2(0, 0); }
        private Vector2 GetBtnDnPosition() { return new Vector2(0, Height - BtnSize.Y); }
        private Vector2 GetBtnLockPosition() { return new Vector2(0, 0); }

        private bool IsContainedWithin(int x, int y, Vector2 btn, Vector2 size)
        {
            // The right and bottom edges are exclusive, matching Rectangle.Contains.
            if (x >= btn.X && y >= btn.Y && x < btn.X + size.X && y < btn.Y + size.Y) { return true; }

            return false;
        }

        protected override void MouseDown(int x, int y, MouseButton button)
        {
            if (button == MouseButton.Left)
            {
                // These hit tests are independent ifs, so overlapping regions could each apply;
                // the grabber test below runs last and its state wins.
                if (IsContainedWithin(x, y, GetBtnUpPosition(), BtnSize))
                {
                    _MouseState = MouseState.DownOnBtnUp;
                    _ScrollTime = 0;
                }


                if (IsContainedWithin(x, y, GetBtnDnPosition(), BtnSize))
                {
                    _MouseState = MouseState.DownOnBtnDn;
                    _ScrollTime = 0;
                }

                if (_AllowLock)
                {
                    if (IsContainedWithin(x, y, GetBtnLockPosition(), BtnLockSize))
                    {
                        _IsScrollLocked = !_IsScrollLocked;
                        // Releasing the lock jumps the contents to the end.
                        if (_IsScrollLocked == false) { _Contents.ScrollValue = _Contents.ScrollMax; }
                    }
                }

                Rectangle scrollArea;
                Rectangle grabArea;
                float contentPixelsPerGrabberPixel;
                if (GetGrabberVars(out scrollArea, out grabArea, out contentPixelsPerGrabberPixel))
                {
                    if (grabArea.Contains(x, y))
                    {
                        _MouseState = MouseState.DownOnGrabber;
                        _MouseDownOnGrabberOriginalGrabberY = y;
                        _MouseDownOnGrabberOriginalContentY = _Contents.ScrollValue;
                        _MouseDownOnGrabberContentPixelsPerGrabberPixel = contentPixelsPerGrabberPixel;
                    }
                    else if (scrollArea.Contains(x, y))
                    {
                        // A click on the track above or below the grabber pages by one visible
                        // height; a click exactly on grabArea.Bottom matches neither branch.
                        if (y < grabArea.Top)
                        {
                            _Contents.ScrollValue -= _Contents.VisibleHeight;
                        }
                        else if (y > grabArea.Bottom)
                        {
                            _Contents.ScrollValue += _Contents.VisibleHeight;
                        }
                    }
                }
            }
        }

        protected override void MouseUp(int x, int y, MouseButton button)
        {
            _MouseState = MouseState.None;
        }

        protected override void MouseOver(int x, int y)
        {
            if (IsMovingGrabber)
            {
                // Example: pressed at y 50 with content 100 and ratio 4.6; moving to y 60 sets
                // ScrollValue to (int)(100 + 46) = 146.
                _Contents.ScrollValue = (int)(_MouseDownOnGrabberOriginalContentY + (y - _MouseDownOnGrabberOriginalGrabberY) * _MouseDownOnGrabberContentPixelsPerGrabberPixel);
            }
        }

        protected override void MouseWheelScroll(int value)
        {
            // Any clamping of the result is left to the contents' ScrollValue setter.
            _Contents.ScrollValue = _Contents.ScrollValue + (value * ScrollDelta);
        }
    }
}
