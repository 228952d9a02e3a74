/*
 * Mode that shows a full-screen frame with a title and one 200-wide button per choice. Pressing a
 * button runs that choice's action. Disposing calls Reset(false) on the user interface.
 */
namespace BELRIRA.Core.Modes
{
    using System;
    using UI;
    using UI.Controls;
    using UI.Controls.Stacks;

    class ModeChoiceScreenNoDeps : AMode
    {
        private readonly string _Title;
        private readonly Tuple<string, Action>[] _Choices;

        internal ModeChoiceScreenNoDeps(string title, params Tuple<string, Action>[] choices)
        {
            _Title = title;
            _Choices = choices;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            var screen = CoreBusServices.Get<UserInterface>();
            var frame = screen.ChildAdd(new Frame(screen.Width, screen.Height));
            // A spacer at each end of the stack shares the free height equally, so the title and
            // buttons sit in the vertical middle.
            var vStack = frame.ChildAdd(new VStack(frame.Width, frame.Height, 4)
                .ChildAddStack(new StackSpacer())
                .ChildAddStack(new Label(frame.Width, 12, _Title, true)));
            foreach (Tuple<string, Action> choice in _Choices)
                vStack.ChildAddStack(new Button(200, 14, choice.Item1, c => { choice.Item2(); }));
            vStack.ChildAddStack(new StackSpacer());
        }

        protected override void OnDispose()
        {
            CoreBusServices.Get<UserInterface>().Reset(false);
            base.OnDispose();
        }
    }
}
