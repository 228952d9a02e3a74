/*
 * Defines the abstract base for UI controls. Each control owns a lazily created list of children
 * whose positions are relative to their parent, so screen coordinates come from summing the
 * ancestors' X and Y. Each frame, Update initializes newly added children, updates the live ones,
 * prunes disposed ones and can grow the control to fit them; Draw then walks the children in list
 * order, calling DrawBefore and Draw with accumulated positions. Input arrives through HitTest,
 * which collects the controls under the mouse, and through the Invoke methods, which turn screen
 * points into local ones before calling the virtual hooks and subscribed delegates. Tab navigation
 * passes keyboard focus between siblings and up the tree, and the protected helpers draw
 * rectangles, bevels and lines from a one-pixel texture in screen space.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Data;
using BELRIRA.Core.Display;
using BELRIRA.Core.Extensions;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI.Controls.Stacks;
using BELRIRA.Core.UI.Interfaces;

#endregion

namespace BELRIRA.Core.UI
{
    // ReSharper disable InconsistentNaming

    internal abstract class AControl : IParent
    {
        #region Variables

        /// <summary>
        /// Added to a bevel amount passed to DrawRectBorder to ask for a black outline; amounts
        /// whose magnitude exceeds 64 have this subtracted back, so 130 means a two-ring bevel with
        /// a black edge.
        /// </summary>
        internal const int CONST_BEVEL_BLACK_EDGE = 128;
        internal static readonly Color HueDefaultEdge = Colors.UiWindowEdge;
        internal static readonly Color HueDefaultBackground = Colors.UiWindowBackground;
        internal static readonly Color HueDefaultForeground = Colors.UiWindowForeground;
        internal static readonly Color HueDefaultSelected = Colors.UiWindowFocus;
        /// <summary>
        /// Black at 60 percent opacity.
        /// </summary>
        internal static readonly Color HueShadow = new Color(0f, 0f, 0f, 0.6f);
        internal static readonly Color HueDefaultFontColor = Color.White;

        /// <summary>
        /// Brightness factors for DrawRectBeveled, indexed first by bevel depth minus one and then
        /// by ring, outermost ring first; depth 2 uses 0.65 for the outer ring and 0.8 for the
        /// next.
        /// </summary>
        private static readonly float[][] CONST_BEVEL_AMOUNTS = { new[] { 0.7f },
                                                                 new[] { 0.65f, 0.8f },
                                                                 new[] { 0.6f, 0.75f, 0.9f } };

        /// <summary>
        /// Position is relative to the parent's top-left corner and size is in pixels; ScreenX and
        /// ScreenY add the ancestors' offsets.
        /// </summary>
        private Rectangle _Area;
        /// <summary>
        /// Created on first access through Children; disposed entries stay here until the next
        /// UpdateControls removes them.
        /// </summary>
        private List<AControl> _Children;
        /// <summary>
        /// Lock held while the child list is added to, searched, pruned, drawn or hit-tested.
        /// </summary>
        private readonly object _ChildRoot = new object();
        private bool _HandlesKeyboardFocus;
        /// <summary>
        /// One flag per MouseButton value, so the enum's values must fall in 0 to 4;
        /// InvokeMouseDown sets a flag, and InvokeMouseUp or ClearMouseDown clears it.
        /// </summary>
        private readonly bool[] _MouseDown = new bool[5];
        private bool _HandlesMouseInput;
        private bool _HandlesDoubleClick;
        private PropertyX<bool> _IsEnabled;
        /// <summary>
        /// Zero means no click is waiting for a second one; otherwise it holds the
        /// CoreBusServices.TotalSeconds deadline by which the next click counts as a double click.
        /// </summary>
        private double _MaxTimeForDoubleClick = 0.0;
        /// <summary>
        /// Screen point of the last mouse down, used by InvokeMouseOver to cancel a pending double
        /// click when the pointer drifts.
        /// </summary>
        private Point _LastClickPosition = Point.Zero;
        /// <summary>
        /// Local point from the last InvokeMouseOver, handed out by IsMouseOverOutputPosition.
        /// </summary>
        private Point _LastMouseOverPosition = Point.Zero;
        /// <summary>
        /// This control disposes its tooltip when replacing it, when the mouse leaves (unless the
        /// tooltip is modal) and in Dispose.
        /// </summary>
        private AControl _Tooltip;
        /// <summary>
        /// Resolved once in the constructor from CoreBusServices.
        /// </summary>
        protected readonly UserInterface UserInterface;
        #region Events

        internal delegate void ControlEventHandler(AControl control);
        internal delegate void MouseEventHandlerBtn(AControl control, MouseButton btn);
        /// <summary>
        /// Receives the mouse point in the control's local coordinates and returns the tooltip
        /// control to show, which this control then disposes when done.
        /// </summary>
        internal delegate AControl CreateTooltipOnMouseOverHandler(AControl c, int x, int y);
        internal delegate void MouseEventHandlerPosition(AControl control, int x, int y);
        internal delegate void MouseEventHandlerPositionBtn(AControl control, int x, int y, MouseButton btn);

        private MouseEventHandlerPositionBtn _OnMouseClick;
        private ControlEventHandler _OnMouseClickLMB;
        private ControlEventHandler _OnMouseClickRMB;
        private MouseEventHandlerPositionBtn _OnMouseDoubleClick;
        private ControlEventHandler _OnMouseDoubleClickLMB;
        private ControlEventHandler _OnMouseDoubleClickRMB;
        private MouseEventHandlerPositionBtn _OnMouseDown;
        private MouseEventHandlerPositionBtn _OnMouseUp;
        private MouseEventHandlerPosition _OnMouseOver;
        private MouseEventHandlerPosition _OnMouseOut;

        /// <summary>
        /// Called by TooltipHandlerOnMouseOver only while no live tooltip exists.
        /// </summary>
        protected CreateTooltipOnMouseOverHandler _CreateTooltipOnMouseOver;

        protected AControl Tooltip => _Tooltip;
        #endregion
        #endregion Events

        #region Children Logic

        /// <summary>
        /// Sets the parent before the child joins the list. Resetting Position to zero calls
        /// ControlMove if the control had been placed elsewhere, so the child always starts at its
        /// parent's origin. The child is not initialized here; the parent's next Update does that.
        /// Returns the list's last entry, which is the control just added.
        /// </summary>
        public virtual T ChildAdd<T>(T control)
            where T : AControl
        {
            if (control == null) return null;

            control.Parent = this;
            control.Position = Point.Zero;

            lock (_ChildRoot)
            {
                Children.Add(control);
            }

            return ChildLast as T;
        }

        /// <summary>
        /// Works like the other overload, but the final position is applied after the child is in
        /// the list, so a ControlMove override already sees its parent and siblings. Example:
        /// ChildAdd(10, 20, label) puts label at (10, 20) relative to this control.
        /// </summary>
        public virtual T ChildAdd<T>(int x, int y, T control)
            where T : AControl
        {
            if (control == null) return null;

            control.Parent = this;
            control.Position = Point.Zero;

            lock (_ChildRoot)
            {
                Children.Add(control);
            }

            control.Position = new Point(x, y);

            return control;
        }

        /// <summary>
        /// Depth-first, pre-order search: each child is tested before its own descendants, and the
        /// first match wins. A child matches when its type is T or derives from T and, if localID
        /// is given, its ID equals it. A child with the wrong ID is still searched below, while
        /// disposed children and everything under them are skipped. Returns null when nothing
        /// matches.
        /// </summary>
        internal T ChildGet<T>(int? localID = null) where T : AControl
        {
            lock (_ChildRoot)
            {
                for (var c = 0; c < Children.Count;    c++)
                {
                    var child = Children[c];
                    if (child.IsDisposed) continue;

                    if (child.GetType() == typeof(T) || child.GetType().IsSubclassOf(typeof(T)))
                    {
                        // If we got this far, the type of this child is T,
                        // a child class of T, or a child class of a child class, etc...
                        //
                        // Now test to see if an optional local ID was included,
                        // and filter results by it if it was.
                        //
                        // If no local ID was passed in, we automatically return a match.

                        if (localID == null || child.ID == localID)
                            return (T)child;
                    }

                    // The recursion takes each child's own lock, so the search holds one lock per
                    // level on the way down.
                    var grandchild = child.ChildGet<T>(localID);
                    if (grandchild != null)
                        return grandchild;
                }


                return null;
            }
        }

        public AControl ChildLast
        {
            get
            {
                if (Children == null || Children.Count == 0)
                    return null;

                return Children[Children.Count - 1];
            }
        }

        /// <summary>
        /// Creates the list on first read, so Children itself is never null.
        /// </summary>
        internal List<AControl> Children => _Children ?? (_Children = new List<AControl>());

        /// <summary>
        /// Disposes every live child but leaves it in the list. UpdateControls removes disposed
        /// children on the next Update, so callers reading Children before then still see them.
        /// </summary>
        internal virtual void ChildrenClear()
        {
            if (Children == null)
                return;

            for (var i = 0; i <  _Children.Count; i++)
            {
                var child = _Children[i];
                if (child.IsDisposed) continue;

                child.Dispose();
            }
        }
        #endregion Children Logic

        #region Properties

        /// <summary>
        /// When true, DrawBefore draws a soft shadow around this control.
        /// </summary>
        internal virtual bool DrawShadow     { get; set; }

        /// <summary>
        /// When true, DrawBefore darkens the entire interface before this control is drawn.
        /// </summary>
        internal virtual bool DimBehind      { get; set; }

        /// <summary>
        /// False while this control is disabled, uninitialized, disposed or hidden. Otherwise true
        /// when its own flag is set or when any live child, checked recursively by the same rules,
        /// can take focus. The setter stores only this control's own flag.
        /// </summary>
        internal virtual bool HandlesKeyboardFocus
        {
            get
            {
                if (!IsEnabled || !IsInitialized || IsDisposed || !IsVisible)
                    return false;

                if (_HandlesKeyboardFocus)
                    return true;

                if (_Children == null)
                    return false;

                lock (_Children)
                {
                    for (var c = 0; c < _Children.Count; c++)
                    {
                        var child = _Children[c];
                        if (child == null || child.IsDisposed) continue;
                        if (child.HandlesKeyboardFocus) return true;
                    }
                }

                return false;
            }
            set => _HandlesKeyboardFocus = value;
        }

        internal virtual bool HandlesMouseInput
        {
            get => _HandlesMouseInput;
            set => _HandlesMouseInput = value;
        }

        internal virtual bool HandlesMouseDoubleClick
        {
            get => _HandlesDoubleClick;
            set => _HandlesDoubleClick = value;
        }

        /// <summary>
        /// True only when the control is enabled (ancestors included), initialized, not disposed
        /// and has opted into mouse input; HitTest and double-click handling depend on it.
        /// </summary>
        internal bool CheckHandlesMouseInput => IsEnabled && IsInitialized && !IsDisposed && HandlesMouseInput;

        internal int ID { get; set; }

        internal bool IsDisposed { get; private set; }

        internal bool IsEditable { get; set; }

        internal PropertyX<bool> IsEnabled
        {
            // A control counts as enabled only if its own flag and every ancestor's flag are set;
            // a root control has no parent, so only its own flag matters.
            get => _IsEnabled && (Parent?.IsEnabled ?? true);
            set => _IsEnabled = value;
        }

        public bool IsInitialized { get; private set; }

        internal bool IsModal { get; set; }

        /// <summary>
        /// With the default, reports a held button only while this control is also the one under
        /// the mouse; pass false to ask whether the press began here wherever the pointer is now.
        /// </summary>
        internal bool IsMouseDown(MouseButton button, bool onlyIfMouseIsOver = true) => (!onlyIfMouseIsOver || IsMouseOver) && _MouseDown[(int)button];

        internal void ClearMouseDown(MouseButton button)
        {
            _MouseDown[(int)button] = false;
        }

        /// <summary>
        /// Compares identity with the single control that UserInterface tracks as being under the
        /// mouse.
        /// </summary>
        internal virtual bool IsMouseOver                                         => UserInterface.MouseOverControl == this;

        /// <summary>
        /// Returns the local point recorded by the last InvokeMouseOver, or (0, 0) and false when
        /// this control is not under the mouse.
        /// </summary>
        internal bool IsMouseOverOutputPosition(out Point mousePosition)
        {
            if (IsMouseOver)
            {
                mousePosition = _LastMouseOverPosition;
                return true;
            }
            else
            {
                mousePosition = Point.Zero;
                return false;
            }
        }

        internal virtual bool IsMoveable { get; set; }

        /// <summary>
        /// Draw skips hidden children, and every drawing helper does nothing while this is false.
        /// </summary>
        internal PropertyX<bool> IsVisible { get; set; }

        internal int MouseOverHandoffID { get; set; }

        internal AControl Parent { get; set; }

        /// <summary>
        /// Topmost ancestor; a control with no parent returns null, not itself.
        /// </summary>
        internal AControl ParentRoot
        {
            get
            {
                if (Parent == null)
                    return null;

                var root = Parent;
                while (root.Parent != null)
                    root = root.Parent;

                return root;
            }
        }

        /// <summary>
        /// Sum of all ancestors' X values: with a parent at X 10 whose own parent sits at X 20,
        /// this is 30, and ScreenX is 30 plus X.
        /// </summary>
        private int ParentX => Parent != null ? Parent.X + Parent.ParentX : 0;

        private int ParentY => Parent != null ? Parent.Y + Parent.ParentY : 0;

        internal EStackAlignment StackAlignment { get; set; }

        /// <summary>
        /// Returns this so calls can be chained.
        /// </summary>
        internal AControl SetStackAlignment(EStackAlignment alignment)
        {
            StackAlignment = alignment;
            return this;
        }

        internal bool WillCloseOnOutsideClicksIfModal { get; set; }

        /// <summary>
        /// When true, each Update grows Width and Height to cover every child.
        /// </summary>
        internal virtual bool WillExpandToFitContents { get; set; } = true;

        internal virtual bool WillReorderOnMouseDown { get; set; } = true;

        internal bool WillRemainWhenUserInterfaceIsReset { get; set; }

        internal UILayer Layer { get; set; } = UILayer.Default;

        /// <summary>
        /// Vertical shift that Draw applies to children while the left button is held over this
        /// control.
        /// </summary>
        internal virtual int ChildrenOffsetOnMouseDown { get; set; }

        internal int X => _Area.X;

        internal int Y => _Area.Y;

        public int Right => X + Width;

        internal int Bottom => Y + Height;

        internal int ScreenX => ParentX + X;

        internal int ScreenY => ParentY + Y;

        public virtual int Width
        {
            get => _Area.Width;

            set => _Area.Width = value;
        }

        public virtual int Height
        {
            get => _Area.Height;

            set => _Area.Height = value;
        }

        /// <summary>
        /// Relative to the parent. Setting the same point does nothing; any other value updates the
        /// area and then calls the ControlMove hook.
        /// </summary>
        internal Point Position
        {
            get => new Point(_Area.X, _Area.Y);
            set
            {
                if (value.X == _Area.X && value.Y == _Area.Y) return;
                _Area.X = value.X;
                _Area.Y = value.Y;
                ControlMove();
            }
        }

        /// <summary>
        /// Unlike Position, writes the fields directly without calling ControlMove or the virtual
        /// Width and Height setters.
        /// </summary>
        public Point Size
        {
            get => new Point(_Area.Width, _Area.Height);
            set
            {
                _Area.Width = value.X;
                _Area.Height = value.Y;
            }
        }

        internal Rectangle Area      => _Area;

        /// <summary>
        /// Same size as Area, but with the top-left corner in screen coordinates.
        /// </summary>
        internal Rectangle AreaScreen => new Rectangle(ScreenX, ScreenY, Width, Height);
        #endregion Properties



        #region Public Logic

        /// <summary>
        /// Looks up UserInterface from CoreBusServices, so that service must exist before any
        /// control is built. A new control is enabled and visible but uninitialized, so it is
        /// neither drawn nor updated until Initialize runs.
        /// </summary>
        protected AControl()
        {
            UserInterface = CoreBusServices.Get<UserInterface>();

            IsDisposed    = false;
            IsEnabled     = true;
            IsInitialized = false;
            IsVisible     = true;
        }

        /// <summary>
        /// Marks this control initialized first and then initializes any children already added.
        /// </summary>
        internal virtual void Initialize()
        {
            IsInitialized = true;
            InitializeControls();

            _Area = new Rectangle(X, Y, Width, Height);
        }

        /// <summary>
        /// Disposes children first, then the tooltip. The flag is set last, and it makes the parent
        /// drop this control on its next UpdateControls.
        /// </summary>
        internal virtual void Dispose()
        {
            ChildrenClear();
            
            DisposeOfToolTip();

            IsDisposed = true;
        }

        /// <summary>
        /// Per-frame order: initialize children added since the last frame, update and prune
        /// children, then grow to fit them. Nothing happens before Initialize or after Dispose.
        /// </summary>
        internal virtual void Update(double totalSeconds, double frameSeconds)
        {
            if (!IsInitialized || IsDisposed)
                return;

            InitializeControls();
            UpdateControls(totalSeconds, frameSeconds);

            if (WillExpandToFitContents)
            {
                DoExpandToFitControls();
            }
        }

        /// <summary>
        /// Called by the parent just before Draw. The dimming layer covers the whole UserInterface
        /// area and is not offset by this control's screen position.
        /// </summary>
        internal virtual void DrawBefore(IUIDisplayBatch batch, Point position, double totalSeconds)
        {
            if (DimBehind)
            {
                DrawRectFilled(
                    batch,
                    new Rectangle(0, 0, UserInterface.Width, UserInterface.Height),
                    new Color(0, 0, 0, 95), false);
            }

            if (DrawShadow)
            {
                DrawShadowFn(batch);
            }
        }

        /// <summary>
        /// position is this control's screen point supplied by the parent; each child gets it plus
        /// the child's relative Position, so offsets accumulate down the tree. Children are drawn
        /// in list order, so later ones appear on top.
        /// </summary>
        internal virtual void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
        {
            if (!IsInitialized) return;

            // Fast cull objects that don't screen at all.
            if (position.Y > ResolutionInternal.Current.Y || position.Y + Height < 0)
            {
                return;
            }

            lock (_ChildRoot)
            {
                // While the left button is pressed over this control, every child is drawn
                // ChildrenOffsetOnMouseDown pixels lower.
                int offset = IsMouseDown(MouseButton.Left) ? ChildrenOffsetOnMouseDown : 0;

                for (var i = 0; i < Children.Count; i++)
                {
                    var control = Children[i];
                    if (!control.IsInitialized || !control.IsVisible)
                        continue;

                    var controlPosition = new Point(control.Position.X + position.X, control.Position.Y + position.Y + offset);
                    control.DrawBefore(batch, controlPosition, totalSeconds);
                    control.Draw(batch, controlPosition, totalSeconds);
                }
            }
        }

        /// <summary>
        /// Stacks three translucent black rectangles in local coordinates, each with alpha 47, so
        /// the shade darkens where they overlap. Each pass reaches less far to the sides and
        /// further downward: the first sticks out 3 pixels either side and is shifted down 1, the
        /// last sticks out 1 pixel either side and ends 3 pixels below the bottom.
        /// </summary>
        private void DrawShadowFn(IUIDisplayBatch batch)
        {
            var rect = new Rectangle(-3, +1, Width + 6, Height);
            DrawRectFilled(batch, rect, new Color(0, 0, 0, 47), true);

            rect = new Rectangle(-2, 0, Width + 4, Height + 2);
            DrawRectFilled(batch, rect, new Color(0, 0, 0, 47), true);

            rect = new Rectangle(-1, -1, Width + 2, Height + 4);
            DrawRectFilled(batch, rect, new Color(0, 0, 0, 47), true);
        }

        /// <summary>
        /// Null handlers are ignored, and the method returns this so subscriptions can be chained;
        /// the other Subscribe methods work the same way.
        /// </summary>
        internal AControl SubscribeToMouseClick(MouseEventHandlerPositionBtn handler)
        {
            if (handler != null)
                _OnMouseClick += handler;

            return this;
        }

        internal AControl SubscribeToMouseClickLMB(ControlEventHandler handler)
        {
            if (handler != null)
                _OnMouseClickLMB += handler;

            return this;
        }

        internal AControl SubscribeToMouseClickRMB(ControlEventHandler handler)
        {
            if (handler != null)
                _OnMouseClickRMB += handler;

            return this;
        }

        internal AControl SubscribeToMouseDoubleClick(MouseEventHandlerPositionBtn handler)
        {
            if (handler != null)
                _OnMouseDoubleClick += handler;

            return this;
        }

        internal AControl SubscribeToMouseDoubleClickLMB(ControlEventHandler handler)
        {
            if (handler != null)
                _OnMouseDoubleClickLMB += handler;

            return this;
        }

        internal AControl SubscribeToMouseDoubleClickRMB(ControlEventHandler handler)
        {
            if (handler != null)
                _OnMouseDoubleClickRMB += handler;

            return this;
        }

        internal AControl SubscribeToMouseDown(MouseEventHandlerPositionBtn handler)
        {
            if (handler != null)
                _OnMouseDown += handler;

            return this;
        }

        internal AControl SubscribeToMouseUp(MouseEventHandlerPositionBtn handler)
        {
            if (handler != null)
                _OnMouseUp += handler;

            return this;
        }

        internal AControl SubscribeToMouseOver(MouseEventHandlerPosition handler)
        {
            if (handler != null)
                _OnMouseOver += handler;

            return this;
        }

        internal AControl SubscribeToMouseOut(MouseEventHandlerPosition handler)
        {
            if (handler != null)
                _OnMouseOut += handler;

            return this;
        }

        /// <summary>
        /// Removes the handler from only the first list that contains it, checked in the order
        /// click, double click, down, up.
        /// </summary>
        internal void Unsubscribe(MouseEventHandlerPositionBtn handler)
        {
            if (_OnMouseClick?.GetInvocationList().Contains(handler) == true) _OnMouseClick -= handler;
            else if (_OnMouseDoubleClick?.GetInvocationList().Contains(handler) == true) _OnMouseDoubleClick -= handler;
            else if (_OnMouseDown?.GetInvocationList().Contains(handler) == true) _OnMouseDown -= handler;
            else if (_OnMouseUp?.GetInvocationList().Contains(handler) == true) _OnMouseUp -= handler;
        }

        /// <summary>
        /// Unlike the button overload, removes the handler from both lists if it is in both.
        /// </summary>
        internal void Unsubscribe(MouseEventHandlerPosition handler)
        {
            if (_OnMouseOver?.GetInvocationList().Contains(handler) == true) _OnMouseOver -= handler;
            if (_OnMouseOut?.GetInvocationList().Contains(handler) == true) _OnMouseOut -= handler;
        }

        /// <summary>
        /// Removes the handler from every list that contains it.
        /// </summary>
        internal void Unsubscribe(ControlEventHandler handler)
        {
            if (_OnMouseClickLMB?.GetInvocationList().Contains(handler) == true) _OnMouseClickLMB -= handler;
            if (_OnMouseClickRMB?.GetInvocationList().Contains(handler) == true) _OnMouseClickRMB -= handler;
            if (_OnMouseDoubleClickLMB?.GetInvocationList().Contains(handler) == true) _OnMouseDoubleClickLMB -= handler;
            if (_OnMouseDoubleClickRMB?.GetInvocationList().Contains(handler) == true) _OnMouseDoubleClickRMB -= handler;
        }
        #endregion Event Logic

        #region Processing

        /// <summary>
        /// Initializes children that are neither initialized nor disposed. The first such child
        /// that can take keyboard focus gets it, but only while no control holds focus.
        /// </summary>
        private void InitializeControls()
        {
            lock (_ChildRoot)
            {
                foreach (var child in Children)
                {
                    if (child.IsInitialized || child.IsDisposed) continue;
                    child.Initialize();

                    if (UserInterface.KeyboardFocusControl == null && child.HandlesKeyboardFocus)
                    {
                        UserInterface.KeyboardFocusControl = child;
                    }
                }
            }
        }

        /// <summary>
        /// Updates live children, then removes disposed ones and lets UserInterface reorder the
        /// list by UI layer. Removals are gathered first because removing inside a foreach over the
        /// same list would throw.
        /// </summary>
        private void UpdateControls(double totalSeconds, double frameSeconds)
        {
            lock (_ChildRoot)
            {
                for (int i = 0; i < Children?.Count; i++)
                {
                    var child = Children[i];
                    if (!child.IsInitialized || child.IsDisposed) continue;
                    child.Update(totalSeconds, frameSeconds);
                }

                var removeList = new List<AControl>();
                foreach (var child in Children)
                {
                    if (child.IsDisposed)
                    {
                        removeList.Add(child);
                    }
                }

                foreach (var child in removeList)
                {
                    Children.Remove(child);
                }

                UserInterface.OrderControlsBasedOnUILayerMetaData(Children);
            }
        }

        /// <summary>
        /// Only grows, never shrinks. Example: children at X 10 width 50 and X 40 width 30 give
        /// xMax 70, so a control 60 wide becomes 70. Returns true when either dimension changed.
        /// </summary>
        protected virtual bool DoExpandToFitControls()
        {
            lock (_ChildRoot)
            {
                var expanded = false;

                if (Children?.Count > 0)
                {
                    var xMax = 0;
                    var yMax = 0;

                    foreach (var child in Children)
                    {
                        if (xMax < child.X + child.Width)
                            xMax = child.X + child.Width;

                        if (yMax < child.Y + child.Height)
                            yMax = child.Y + child.Height;
                    }

                    if (xMax > Width)
                    {
                        Width = xMax;
                        expanded = true;
                    }

                    if (yMax > Height)
                    {
                        Height = yMax;
                        expanded = true;
                    }
                }

                return expanded;
            }
        }

        /// <summary>
        /// Replaces any previous factory and returns this for chaining.
        /// </summary>
        internal AControl SetTooltipHandlerOnMouseOver(CreateTooltipOnMouseOverHandler handler)
        {
            _CreateTooltipOnMouseOver = handler;
            return this;
        }

        /// <summary>
        /// Disposes the current tooltip before taking the new one, which may be null.
        /// </summary>
        protected void SetToolTip(AControl tooltip)
        {
            DisposeOfToolTip();
            _Tooltip = tooltip;
        }

        protected void DisposeOfToolTip()
        {
            if (_Tooltip != null)
            {
                _Tooltip.Dispose();
                _Tooltip = null;
            }
        }

        /// <summary>
        /// Creates a tooltip only when a factory is set, the local point lies inside the control's
        /// bounds and no live tooltip exists, so moving within the control keeps the same tooltip.
        /// </summary>
        private void TooltipHandlerOnMouseOver(int x, int y)
        {
            if (_CreateTooltipOnMouseOver != null && x >= 0 && x < Width && y >= 0 && y < Height)
            {
                if (_Tooltip == null || _Tooltip.IsDisposed)
                {
                    SetToolTip(_CreateTooltipOnMouseOver(this, x, y));
                }
            }
        }

        /// <summary>
        /// A tooltip marked modal survives the mouse leaving.
        /// </summary>
        private void TooltipHandlerOnMouseOut()
        {
            if (_Tooltip != null && !_Tooltip.IsModal)
            {
                DisposeOfToolTip();
            }
        }

        /// <summary>
        /// Position is relative to the parent, so this centers on screen only for a control with no
        /// parent. Example: a 200 by 100 control in an 800 by 600 interface goes to (300, 250);
        /// integer division rounds odd remainders down.
        /// </summary>
        internal AControl CenterThisControlOnScreen()
        {
            Position = new Point(
                (UserInterface.Width  - Width)  / 2,
                (UserInterface.Height - Height) / 2);

            return this;
        }

        internal void MakeThisADragger()
        {
            HandlesMouseInput = true;
            IsMoveable = true;
        }
        #endregion Processing Logic

        #region Chat input management

        /// <summary>
        /// Passes entered text up the parent chain until an override handles it; a root without an
        /// override drops it.
        /// </summary>
        internal virtual void KeyboardReturn(int textID, string text)
        {
            Parent?.KeyboardReturn(textID, text);
        }

        /// <summary>
        /// True when c is this control or any of its ancestors.
        /// </summary>
        internal bool IsThisOrParent(AControl c)
        {
            if (this == c) return true;
            if (Parent == null) return false;
            return Parent.IsThisOrParent(c);
        }
        #endregion Chat Logic

        #region Event Handlers

        /// <summary>
        /// Hooks for subclasses; all mouse coordinates they receive are local to the control.
        /// </summary>
        protected virtual void MouseDown(int x, int y, MouseButton button) { }

        protected virtual void MouseUp(int x, int y, MouseButton button) { }

        protected virtual void MouseOver(int x, int y) { }

        protected virtual void MouseOut(int x, int y) { }

        protected virtual void MouseClick(int x, int y, MouseButton button) { }

        protected virtual void MouseDoubleClick(int x, int y, MouseButton button) { }

        protected virtual void MouseWheelScroll(int value) { }

        protected virtual void KeyboardEventPress(InputEventKeyboard e) { }

        protected virtual void KeyboardEventDown(InputEventKeyboard e) { }

        protected virtual void ControlMove() { }

        /// <summary>
        /// Hit-test hook in local coordinates; returning false lets a subclass ignore parts of its
        /// rectangle.
        /// </summary>
        protected virtual bool IsPointWithinControl(int x, int y) => true;
        #endregion Event Handling Logic

        #region Event Invocation

        /// <summary>
        /// Records the press and its screen point, then converts to local coordinates by
        /// subtracting the control's screen position. A press at screen (100, 50) on a control
        /// whose ScreenX and ScreenY are (80, 40) reaches MouseDown as (20, 10). The override runs
        /// before subscribers.
        /// </summary>
        internal void InvokeMouseDown(Point position, MouseButton button)
        {
            _MouseDown[(int) button] = true;
            _LastClickPosition = position;

            var localX = position.X - X - ParentX;
            var localY = position.Y - Y - ParentY;
            MouseDown(localX, localY, button);
            _OnMouseDown?.Invoke(this, localX, localY, button);
        }

        /// <summary>
        /// Clears the button flag before notifying, so handlers already see the button as up.
        /// </summary>
        internal void InvokeMouseUp(Point position, MouseButton button)
        {
            _MouseDown[(int) button] = false;

            var localX = position.X - X - ParentX;
            var localY = position.Y - Y - ParentY;
            MouseUp(localX, localY, button);
            _OnMouseUp?.Invoke(this, localX, localY, button);
        }

        /// <summary>
        /// Moving more than 3 pixels from the last press, counting horizontal plus vertical
        /// distance, cancels a pending double click; going from (10, 10) to (12, 12) is 4 and
        /// cancels it.
        /// </summary>
        internal void InvokeMouseOver(Point position)
        {
            const int cMaxDist = 3;

            if (Math.Abs(_LastClickPosition.X - position.X) + Math.Abs(_LastClickPosition.Y - position.Y) > cMaxDist)
            {
                _MaxTimeForDoubleClick = 0;
            }

            var localX = position.X - X - ParentX;
            var localY = position.Y - Y - ParentY;
            _LastMouseOverPosition = new Point(localX, localY);

            // The tooltip is created before the override and subscribers run.
            TooltipHandlerOnMouseOver(localX, localY);
            MouseOver(localX, localY);
            _OnMouseOver?.Invoke(this, localX, localY);
        }

        /// <summary>
        /// The tooltip is closed before MouseOut and subscribers run.
        /// </summary>
        internal void InvokeMouseOut(Point position)
        {
            var localX = position.X - X - ParentX;
            var localY = position.Y - Y - ParentY;

            TooltipHandlerOnMouseOut();
            MouseOut(localX, localY);
            _OnMouseOut?.Invoke(this, localX, localY);
        }

        /// <summary>
        /// A first click stores a deadline of now plus Settings.DoubleClickSeconds; a second click
        /// at or before it clears the deadline and is a double click. A click after the deadline
        /// counts as a single click and stores a new deadline. Example: a click at
        /// 10.0 with a 0.5 setting stores 10.5, so a click at 10.3 is a double click.
        /// </summary>
        internal void InvokeMouseClick(Point position, MouseButton button)
        {
            var localX = position.X - X - ParentX;
            var localY = position.Y - Y - ParentY;

            var total = CoreBusServices.TotalSeconds;
            var doubleClickFlag = false;

            if (_MaxTimeForDoubleClick != 0 && total <= _MaxTimeForDoubleClick)
            {
                _MaxTimeForDoubleClick = 0;
                doubleClickFlag = true;
            }
            else
            {
                _MaxTimeForDoubleClick = total + Settings.DoubleClickSeconds;
            }

            // Double clicks go only to controls that take mouse input and double clicks. Otherwise
            // the second click is reported as an ordinary click, though the pending deadline has
            // already been cleared.
            if (CheckHandlesMouseInput && HandlesMouseDoubleClick && doubleClickFlag)
            {
                MouseDoubleClick(localX, localY, button);
                _OnMouseDoubleClick?.Invoke(this, localX, localY, button);
                if ( button == MouseButton.Left)
                {
                    _OnMouseDoubleClickLMB?.Invoke(this);
                }
                else if (button == MouseButton.Right)
                {
                    _OnMouseDoubleClickRMB?.Invoke(this);
                }
            }
            else
            {
                MouseClick(localX, localY, button);
                _OnMouseClick?.Invoke(this, localX, localY, button);
                if (button == MouseButton.Left)
                {
                    _OnMouseClickLMB?.Invoke(this);
                }
                else if (button == MouseButton.Right)
                {
                    _OnMouseClickRMB?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// A scroll bar handles the wheel itself; any other control looks for one through
        /// RecursiveMouseWheelScroll.
        /// </summary>
        internal void InvokeMouseWheelScroll(int value)
        {
            if (this is IScrollBar)
            {
                MouseWheelScroll(value);
            }
            else
            {
                RecursiveMouseWheelScroll(value);
            }
        }

        /// <summary>
        /// Walks up the tree and gives the wheel to the first child scroll bar found at each level;
        /// at the root it checks UserInterface.OpenControls instead. Returns false when no scroll
        /// bar is found.
        /// </summary>
        private bool RecursiveMouseWheelScroll(int value)
        {

            if (Parent == null)
            {

                foreach (var c in UserInterface.OpenControls)
                {
                    if (!(c is IScrollBar)) continue;

                    c.MouseWheelScroll(value);
                    return true;
                }

                return false;
            }

            foreach (var c in Children)
            {
                if (!(c is IScrollBar)) continue;

                c.MouseWheelScroll(value);
                return true;
            }

            return Parent.RecursiveMouseWheelScroll(value);
        }

        /// <summary>
        /// _Area is in parent coordinates, so the screen point is first shifted by the ancestors'
        /// offsets. Children are tested last to first, the reverse of draw order, and this control
        /// is added after them, so deeper and topmost controls come earlier in focused. Children
        /// receive false, so they join only if they take mouse input themselves. The result reports
        /// whether focused holds anything, including entries added before this call.
        /// </summary>
        internal virtual bool HitTest(List<AControl> focused, Point position, bool alwaysHandleMouseInput)
        {
            lock (_ChildRoot)
            {
                if (_Area.Contains(position.X - ParentX, position.Y - ParentY) &&
                    IsPointWithinControl(position.X - X - ParentX, position.Y - Y - ParentY))
                {
                    for (var i = Children.Count - 1; i >= 0; i--)
                    {
                        var c = Children[i];
                        c?.HitTest(focused, position, false);
                    }

                    if (alwaysHandleMouseInput || CheckHandlesMouseInput)
                        focused.Add(this);
                }

                if (focused.Count == 0)
                {
                    return false;
                }
                return true;
            }
        }

        internal void InvokeKeyboardEventPress(InputEventKeyboard e) => KeyboardEventPress(e);

        internal void InvokeKeyboardEventDown(InputEventKeyboard e) => KeyboardEventDown(e);
        #endregion

        #region Keyboard Focus

        /// <summary>
        /// c is the child asking to move focus on, or null to start from one end. A forward search
        /// runs from the slot after c to the end, then wraps from the start up to c; a reverse
        /// search runs from the slot before c to the start, then from the end back down. Example
        /// with children A, B, C and c = B: forward tries C, then A. If nothing fits, the parent
        /// searches onward from this control.
        /// </summary>
        internal void KeyboardTabToNextFocus(AControl c, bool reverse = false)
        {
            int idx, i;

            if (reverse)
            {
                // Start one control behind the last that tried to pass focus up to us,
                // and search towards the beginning of the list for another suitable control.
                idx = ( c == null ) ? Children.Count : Children.IndexOf(c);
                for (i = idx - 1; i >= 0; i--)
                {
                    if ( Children[i].HandlesKeyboardFocus)
                    {
                        // The chosen child may be a container, so focus goes to the deepest
                        // control beneath it that accepts focus.
                        UserInterface.KeyboardFocusControl = Children[i].FindControlThatAcceptsKeyboardFocus();
                        return;
                    }
                }

                // If we didn't find one, try to search in the reverse direction again, this time
                // starting from the end of our internal control list.
                for (i = Children.Count - 1; i > idx; i--)
                {
                    if (Children[i].HandlesKeyboardFocus)
                    {
                        UserInterface.KeyboardFocusControl = Children[i].FindControlThatAcceptsKeyboardFocus();
                        return;
                    }
                }

                // If we still can't find something, ask our parent to find the next one for us.
                Parent?.KeyboardTabToNextFocus(this, reverse);

            }
            else 
            {
                // If we were called by one of our controls
                // doing a 'tab next', save that control reference.
                idx = c == null ? -1 : Children.IndexOf(c);

                // Start one control past the last that tried to pass focus up to us,
                // and search towards the end of the list for another suitable control.
                for (i = idx + 1; i < Children.Count; i++) 
                {
                    if (Children[i].HandlesKeyboardFocus)
                    {
                        UserInterface.KeyboardFocusControl = Children[i].FindControlThatAcceptsKeyboardFocus();
                        return;
                    }
                }

                // If we didn't find one, try again from the beginning of our internal control list.
                for (i = 0; i < idx; i++) {
                    if (Children[i].HandlesKeyboardFocus) {
                        UserInterface.KeyboardFocusControl = Children[i].FindControlThatAcceptsKeyboardFocus();
                        return;
                    }
                }

                // If we still can't find one, ask our parent to find the next one for us.
                Parent?.KeyboardTabToNextFocus(this, reverse);
            }
        }

        /// <summary>
        /// Returns this control if its own flag is set, without the enabled and visibility checks
        /// of HandlesKeyboardFocus. Otherwise it descends into the first child that reports
        /// HandlesKeyboardFocus. Returns null when no control in the subtree qualifies.
        /// </summary>
        internal AControl FindControlThatAcceptsKeyboardFocus()
        {
            if (_HandlesKeyboardFocus)
                return this;

            if (_Children == null)
                return null;

            lock (_Children)
            {
                foreach (var child in _Children)
                {
                    if (child.HandlesKeyboardFocus)
                        return child.FindControlThatAcceptsKeyboardFocus();
                }
            }

            return null;
        }
        #endregion

        #region Drawing

        /// <summary>
        /// Text that starts with "&lt;" and contains "&gt;" gets null; any other text gets the
        /// background's contrast color.
        /// </summary>
        protected static Color? GetContrastColorForNonHtmlText(Color background, string text)
        {
            if ( text.StartsWith("<") && text.Contains(">") )
            {
                return null;
            }
            else
            {
                return background.ContrastColor();
            }
        }

        /// <summary>
        /// Draws a one-pixel outline around the whole control at its screen position as four
        /// one-pixel-thick strips; nothing is drawn while hidden.
        /// </summary>
        protected void DrawBounds(IUIDisplayBatch batch, Color color)
        {
            if (!IsVisible) return;

            batch.DrawUI(BelriraTexture.PixelOpaque, new Vector3(ScreenX, ScreenY, 0), new Vector2(Width, 1), null, color, null, false);
            batch.DrawUI(BelriraTexture.PixelOpaque, new Vector3(ScreenX, ScreenY + Height - 1, 0), new Vector2(Width, 1), null, color, null, false);
            batch.DrawUI(BelriraTexture.PixelOpaque, new Vector3(ScreenX, ScreenY, 0), new Vector2(1, Height), null, color, null, false);
            batch.DrawUI(BelriraTexture.PixelOpaque, new Vector3(ScreenX + Width - 1, ScreenY, 0), new Vector2(1, Height), null, color, null, false);
        }

        /// <summary>
        /// rect is local unless dontOffset is set, in which case it is already in screen
        /// coordinates. skipBottom omits the bottom edge and shortens the sides by one pixel.
        /// </summary>
        protected void DrawRect(IUIDisplayBatch batch, Rectangle rect, Color color, bool skipBottom = false, bool dontOffset = false)
        {
            if (!IsVisible) return;

            if (!dontOffset)
            {
                rect.Offset(ScreenX, ScreenY);
            }

            var height = rect.Height - (skipBottom ? 1 : 0);

            batch.DrawUI(BelriraTexture.PixelOpaque, new Vector3(rect.X, rect.Y, 0), new Vector2(1, height), null, color, null, false);
            batch.DrawUI(BelriraTexture.PixelOpaque, new Vector3(rect.X + rect.Width - 1, rect.Y, 0), new Vector2(1, height), null, color, null, false);

            if (!skipBottom)
            {
                batch.DrawUI(BelriraTexture.PixelOpaque, new Vector3(rect.X, rect.Y + rect.Height - 1, 0), new Vector2(rect.Width, 1), null, color, null, false);
            }

            batch.DrawUI(BelriraTexture.PixelOpaque, new Vector3(rect.X, rect.Y, 0), new Vector2(rect.Width, 1), null, color, null, false);
        }

        protected void DrawRect(IUIDisplayBatch batch, int x, int y, int w, int h, Color color, bool skipBottom = false, bool dontOffset = false)
        {
            DrawRect(batch, new Rectangle(x, y, w, h), color, skipBottom, dontOffset);
        }

        /// <summary>
        /// An amount of 0 draws a plain outline. A magnitude above 64 asks for a black edge:
        /// CONST_BEVEL_BLACK_EDGE is subtracted, the bevel is drawn one pixel inside, and a black
        /// outline covers the outer pixel. Example: 130 becomes a two-ring bevel inside a black
        /// border, while 2 is a two-ring bevel with no border. Depth is clamped to -3 to 3.
        /// </summary>
        protected void DrawRectBorder(IUIDisplayBatch batch, Rectangle rect, Color color, int bevelAmount, bool skipBottom = false)
        {
            if (bevelAmount == 0)
            {
                DrawRect(batch, rect, color, skipBottom, false);
                return;
            }

            var amount = bevelAmount;
            var blackEdge = false;
            if (Math.Abs(bevelAmount) > 64)
            {
                blackEdge = true;
                amount -= CONST_BEVEL_BLACK_EDGE;
            }

            amount = (int) MathHelper.Clamp(amount, -3, 3);
            DrawRectBeveled(batch, rect, color, amount, blackEdge, skipBottom);

            if (blackEdge)
            {
                DrawRect(batch, rect, Color.Black, skipBottom, false);
            }
        }

        /// <summary>
        /// Positive amounts make the top and right edges lighter and the left and bottom edges
        /// darker; negative amounts swap them. Ring i is inset i pixels and takes its factor from
        /// CONST_BEVEL_AMOUNTS, dividing by it to lighten and multiplying to darken. At depth 2 the
        /// outer ring scales by about 1.54 and 0.65, the inner ring by 1.25 and 0.8. An amount of 0
        /// draws a plain outline and ignores insetOnePixel and skipBottom.
        /// </summary>
        protected void DrawRectBeveled(IUIDisplayBatch batch, Rectangle rect, Color color, int amount, bool insetOnePixel, bool skipBottom = false)
        {
            if (!IsVisible) return;

            if (amount == 0)
            {
                DrawRect(batch, rect, color, false, false);
                return;
            }

            amount = (int) MathHelper.Clamp(amount, -3, 3);

            if (insetOnePixel)
            {
                rect.Inflate(-1, -1);
            }

            for (var i = 0; i < Math.Abs(amount); i++)
            {
                var box = rect;
                // The rect is local, so each ring is moved to screen space.
                box.Offset(ScreenX, ScreenY);
                box.Inflate(-i, -i);

                var color1 = CONST_BEVEL_AMOUNTS[Math.Abs(amount) - 1][i];
                Color c1, c2;
                if (amount > 0)
                {
                    c1 = Color.Multiply(color, 1f / color1);
                    c2 = Color.Multiply(color, color1);
                }
                else
                {
                    c2 = Color.Multiply(color, 1f / color1);
                    c1 = Color.Multiply(color, color1);
                }

                // Color.Multiply also scales alpha, so the original opacity is restored.
                c1.A = color.A;
                c2.A = color.A;

                batch.DrawUI(BelriraTexture.PixelOpaque, new Vector3(box.X, box.Y, 0), new Vector2(1, box.Height), null, c2, null, false); // left   
                batch.DrawUI(BelriraTexture.PixelOpaque, new Vector3(box.X + box.Width - 1, box.Y, 0), new Vector2(1, box.Height), null, c1, null, false); // right   
                if (!skipBottom)
                {
                    // One pixel shorter than the box, so it stops before the right edge's column.
                    batch.DrawUI(BelriraTexture.PixelOpaque, new Vector3(box.X, box.Y + box.Height - 1, 0), new Vector2(box.Width - 1, 1), null, c2, null, false); // bottom
                }
                batch.DrawUI(BelriraTexture.PixelOpaque, new Vector3(box.X, box.Y, 0), new Vector2(box.Width, 1), null, c1, null, false); // top
            }
        }

        /// <summary>
        /// By default rect is local and is moved to screen space; pass false when it is already in
        /// screen coordinates.
        /// </summary>
        protected void DrawRectFilled(IUIDisplayBatch batch, Rectangle rect, Color color, bool offsetToLocalCoordinates = true)
        {
            if (!IsVisible) return;

            if (offsetToLocalCoordinates)
            {
                rect.Offset(ScreenX, ScreenY);
            }

            batch.DrawUI(BelriraTexture.PixelOpaque, new Vector3(rect.X, rect.Y, 0), new Vector2(rect.Width, rect.Height), null, color, null, false);
        }

        /// <summary>
        /// Takes two corners, the second exclusive: (10, 20, 50, 60) fills a 40 by 40 area starting
        /// at (10, 20).
        /// </summary>
        protected void DrawRectFilled(IUIDisplayBatch batch, int x0, int y0, int x1, int y1, Color color, bool offsetToLocalCoordinates = true)
        {
            DrawRectFilled(batch, new Rectangle(x0, y0, x1 - x0, y1  - y0), color, offsetToLocalCoordinates);
        }

        /// <summary>
        /// p0 is local; draws a strip one pixel tall and width pixels long.
        /// </summary>
        protected void DrawLineHoriz(IUIDisplayBatch batch, Point p0, int width, Color color)
        {
            if (!IsVisible) return;

            batch.DrawUI(BelriraTexture.PixelOpaque, new Vector3(p0.X + ScreenX, p0.Y + ScreenY, 0), new Vector2(width, 1), null, color, null, false);
        }

        /// <summary>
        /// Same as the other overload, but with an explicit thickness.
        /// </summary>
        protected void DrawLineHoriz(IUIDisplayBatch batch, Point p0, int width, int height, Color color)
        {
            if (!IsVisible) return;

            batch.DrawUI(BelriraTexture.PixelOpaque, new Vector3(p0.X + ScreenX, p0.Y + ScreenY, 0), new Vector2(width, height), null, color, null, false);
        }

        /// <summary>
        /// p0 is local; draws a strip one pixel wide and height pixels tall.
        /// </summary>
        protected void DrawLineVert(IUIDisplayBatch batch, Point p0, int height, Color color)
        {
            if (!IsVisible) return;

            batch.DrawUI(BelriraTexture.PixelOpaque, new Vector3(p0.X + ScreenX, p0.Y + ScreenY, 0), new Vector2(1, height), null, color, null, false);
        }

        protected void DrawLineVert(IUIDisplayBatch batch, Point p0, int width, int height, Color color)
        {
            if (!IsVisible) return;

            batch.DrawUI(BelriraTexture.PixelOpaque, new Vector3(p0.X + ScreenX, p0.Y + ScreenY, 0), new Vector2(width, height), null, color, null, false);
        }
        #endregion
    }

    // ReSharper restore InconsistentNaming
}
