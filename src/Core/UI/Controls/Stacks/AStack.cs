/*
 * Base control that lays out its children in a line along one axis. Subclasses map the stacked and
 * secondary dimensions to width or height. Resizing, adding a child, a disposed child or
 * RedoStackLayout sets a layout flag. Update then lays out after updating, and Draw draws nothing
 * while the flag is set. Spacer children share the spare length, and without spacers the children
 * are centered. A child can be selected by mouse, highlighted and reported to subscribers.
 */
namespace BELRIRA.Core.UI.Controls.Stacks
{
    using Assets;
    using Core.Extensions;
    using Core.UI;
    using Input;
    using Microsoft.Xna.Framework;
    using System.Linq;

    abstract class AStack : AControl
    {
        /// <summary>
        /// Subscribers receive the new index and the ID of the child at that index.
        /// </summary>
        internal delegate void OnSelectedIndexChanged(int selectedIndex, int selectedID);

        /// <summary>
        /// When set, Update forces SelectedIndex into range and Draw highlights the selected child.
        /// </summary>
        internal bool AllowSelection;
        internal bool DrawAsFrame;
        /// <summary>
        /// Gap before the first child, between children and after the last one. Half of it also
        /// widens the selection highlight on each side.
        /// </summary>
        internal int Padding;

        /// <summary>
        /// Cleared only by the layout loop in Update.
        /// </summary>
        private bool _MustDoLayout;
        /// <summary>
        /// -1 means no child is selected.
        /// </summary>
        private int _SelectedIndex = -1;
        private OnSelectedIndexChanged _OnSelectedChanged;

        /// <summary>
        /// Subclasses map stack space to a real axis. The stacked dimension runs along the stack
        /// and the secondary one across it. SetPosition and SetSpacerSize take the along-axis value
        /// first.
        /// </summary>
        protected abstract void SetStackedDimension(AControl c, int value);
        protected abstract int GetStackedDimension(AControl c);
        protected abstract int GetSecondaryDimension(AControl c);
        protected abstract void SetPosition(AControl c, int x0, int x1);
        protected abstract void SetSpacerSize(AControl c, int x0, int x1);

        internal override bool WillExpandToFitContents { get { return false; } }
        internal override bool HandlesMouseInput { get { return true; } }
        
        public override int Width
        {
            get { return base.Width; }
            set { base.Width = value; _MustDoLayout = true; }
        }
        public override int Height
        {
            get { return base.Height; }
            set { base.Height = value; _MustDoLayout = true; }
        }

        internal int SelectedIndex
        {
            get { return _SelectedIndex; }
            set
            {
                // Setting the current value again raises nothing. A new value raises the event
                // with Children[value].ID, so it must be a valid child index.
                if (value != _SelectedIndex)
                {
                    _SelectedIndex = value;
                    _OnSelectedChanged?.Invoke(_SelectedIndex, this.Children[value].ID);
                }
            }
        }

        internal AStack SetDrawAsFrame(bool value) { DrawAsFrame = value; return this; }
        internal AStack SetPadding(int value) { Padding = value; return this; }

        internal AStack(int width, int height, params AControl[] children)
        {
            // These go through the overridden setters, so a new stack starts with a layout
            // pending.
            Width = width;
            Height = height;

            foreach (AControl c in children)
                ChildAdd(c);
        }

        internal AStack SubscribeToOnSelectedChanged(OnSelectedIndexChanged onSelectedChanged)
        {
            _OnSelectedChanged += onSelectedChanged;
            return this;
        }
        internal AStack UnsubscribeFromOnSelectedChanged(OnSelectedIndexChanged onSelectedChanged)
        {
            _OnSelectedChanged -= onSelectedChanged;
            return this;
        }

        /// <summary>
        /// The position is ignored because the layout places every child.
        /// </summary>
        public override T ChildAdd<T>(int x, int y, T control)
        {
            return ChildAdd(control);
        }
        public override T ChildAdd<T>(T control)
        {
            // A null control is not added, and default(T) is returned.
            if (control == null) return default(T);

            _MustDoLayout = true;
            var c = base.ChildAdd(control);

            // Each child takes mouse input and reports presses to OnChildMouseDown, which selects
            // it.
            c.HandlesMouseInput = true;
            c.SubscribeToMouseDown(OnChildMouseDown);

            return c;
        }
        /// <summary>
        /// Adds a control and can move it before or after a sibling, then returns the stack for
        /// chaining. A sibling that is not a child is ignored. If both siblings are given, the
        /// after move is applied last.
        /// </summary>
        public AStack ChildAddStack(AControl control, AControl before = null, AControl after = null)
        {
            ChildAdd(control);
            if (before != null && Children.Contains(before))
                Children.Move(control, Children.IndexOf(before));
            if (after != null && Children.Contains(after))
                Children.Move(control, Children.IndexOf(after) + 1);
            return this;
        }
        internal override void ChildrenClear()
        {
            // The field is reset directly, so no selection event fires for a child that is gone.
            _SelectedIndex = -1;
            base.ChildrenClear();
        }

        internal override void Update(double totalSeconds, double frameSeconds)
        {
            // A disposed child forces a new layout.
            foreach (AControl c in Children) if (c.IsDisposed) _MustDoLayout = true;

            base.Update(totalSeconds, frameSeconds);

            // Loops because the layout can grow this stack through SetStackedDimension, whose
            // setter sets the flag again. The second pass then uses the new size.
            while (_MustDoLayout)
            {
                _MustDoLayout = false;
                // With no children the flag is simply cleared.
                if (Children.Count > 0)
                    DoStackLayout();
            }

            if (AllowSelection && Children.Count > 0)
            {
                // Confirm selection has a legal value.
                if (SelectedIndex < 0 || SelectedIndex >= Children.Count)
                    SelectedIndex = 0;
            }
        }

        internal void RedoStackLayout()
        {
            _MustDoLayout = true;
        }

        /// <summary>
        /// Works in two steps: the stack first grows along its axis to fit children plus padding,
        /// then children are placed in order, with spacers taking equal shares of the spare length.
        /// </summary>
        private void DoStackLayout()
        {
            // Reset spacers.
            foreach (AControl c in Children)
                if (c is StackSpacer)
                {
                    // Spacers are zeroed first, so their old size does not count in the children
                    // sum below.
                    c.Width = 0;
                    c.Height = 0;
                }

            // Expand if necessary and possible.
            int cSum = Children.Count + 1; // Account for pre- and post-padding.
            int childrenSum = Children.Sum(d => GetStackedDimension(d));
            int totalCurrent = childrenSum + cSum * Padding;
            // The stack only grows here. It never shrinks.
            if (totalCurrent > GetStackedDimension(this))
                SetStackedDimension(this, totalCurrent);

            // Place children.
            int spacerNum = Children.Count(d => d is StackSpacer);
            // For a 100-high VStack with padding 4 holding a spacer, a 12-high label, a 14-high
            // button and a spacer, childrenSum is 26 over 5 gaps, so paddingArea is 100 - 26 - 20
            // = 54.
            int paddingArea = spacerNum > 0 ? GetStackedDimension(this) - childrenSum - cSum * Padding : 0;
            // Integer division: 54 over 2 spacers gives 27 each, and any remainder is dropped.
            float spacerSize = spacerNum > 0 ? paddingArea / spacerNum : 0;
            // Without spacers, half the spare length goes before the first child, which centers
            // the group. With spacers, the first child starts at Padding.
            int startPos = Padding + (spacerNum == 0 ? (GetStackedDimension(this) - childrenSum - cSum * Padding) / 2 : 0);
            foreach (AControl c in Children)
            {
                if (c is StackSpacer)
                {
                    // Spacers sit at the start of the secondary axis and span its full size.
                    SetPosition(c, startPos, 0);
                    SetSpacerSize(c, (int) spacerSize, GetSecondaryDimension(this));
                    // Continuing the example, the spacer sits at 4, the label at 35, the button at
                    // 51 and the last spacer at 69, ending at 96 plus 4 padding, which is 100.
                    startPos += (int)spacerSize + Padding;
                }
                else
                {
                    int secondaryPosition = 0;
                    // Default centers the child across the stack and RightBottom puts it against
                    // the far edge. Any other value leaves it at 0.
                    if (c.StackAlignment == EStackAlignment.Default)
                        secondaryPosition = (GetSecondaryDimension(this) - GetSecondaryDimension(c)) / 2;
                    else if (c.StackAlignment == EStackAlignment.RightBottom)
                        secondaryPosition = (GetSecondaryDimension(this) - GetSecondaryDimension(c));

                    SetPosition(c, startPos, secondaryPosition);
                    startPos += GetStackedDimension(c) + Padding;
                }
            }
        }

        internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
        {
            // Nothing is drawn while a layout is pending, so children are not shown at old
            // positions.
            if (_MustDoLayout) return;

            if (DrawAsFrame) DrawRectFilled(batch, new Rectangle(0, 0, Width, Height), Colors.UiWindowBackground);
            if (AllowSelection && SelectedIndex >= 0 && SelectedIndex < Children.Count)
            {
                AControl child = Children[SelectedIndex];
                // The highlight reaches half the padding past the child on each side. With padding
                // 4 and a child at 10,20 sized 50 by 12, the rectangle is at 8,18 sized 54 by 16.
                int paddingHalf = Padding / 2;
                DrawRectFilled(batch, new Rectangle(
                    child.X - paddingHalf,
                    child.Y - paddingHalf,
                    child.Width + Padding,
                    child.Height + Padding),
                    Colors.UiWindowFocus);
            }

            base.Draw(batch, position, totalSeconds);
        }

        private void OnChildMouseDown(AControl control, int x, int y, MouseButton btn)
        {
            // Goes through the SelectedIndex setter, so the event fires only when the selection
            // changes.
            SelectedIndex = Children.IndexOf(control);
        }


    }
}
