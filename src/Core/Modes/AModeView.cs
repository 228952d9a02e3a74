/*
 * Base frame for a mode's view, sized to the current internal resolution, with a typed reference
 * to the mode it shows.
 */
namespace BELRIRA.Core.Modes
{
    using Display;
    using UI;
    using UI.Controls;

    class AModeView<T> : Frame
        where T : AMode
    {
        protected readonly T Mode;

        public AModeView(T mode)
            : base(ResolutionInternal.Current.X, ResolutionInternal.Current.Y)
        {
            Mode = mode;
        }
    }
}
