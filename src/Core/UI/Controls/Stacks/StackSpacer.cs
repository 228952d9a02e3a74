/*
 * Control that AStack stretches to fill spare space. A spacer can host a nested stack made by
 * AsHStack or AsVStack. Its Width and Height setters pass each new size on to that stack, so when
 * the parent layout resizes the spacer, the nested stack follows.
 */
namespace BELRIRA.Core.UI.Controls.Stacks
{
    using Core.UI;

    class StackSpacer : AControl
    {
        private AStack _StackChild;

        public override int Width
        {
            get { return base.Width; }
            set
            {
                base.Width = value;
                if (_StackChild != null) _StackChild.Width = value;
            }
        }
        public override int Height
        {
            get { return base.Height; }
            set
            {
                base.Height = value;
                if (_StackChild != null) _StackChild.Height = value;
            }
        }

        internal StackSpacer(int width = 0, int height = 0)
        {
            Width = width;
            Height = height;
        }

        internal HStack AsHStack(int? padding = null)
        {
            // The nested stack starts at the spacer's current size and is returned so the caller
            // can fill it.
            _StackChild = ChildAdd(new HStack(Width, Height, padding));
            return _StackChild as HStack;
        }
        internal VStack AsVStack(int? padding = null)
        {
            _StackChild = ChildAdd(new VStack(Width, Height, padding));
            return _StackChild as VStack;
        }
    }
}
