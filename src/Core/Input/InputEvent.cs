/*
 * Base for input events: it keeps the modifier flags given at creation and a handled flag that
 * consumers set through Handled or SuppressEvent to mark the event as consumed.
 */
namespace BELRIRA.Core.Input
{
    public class InputEvent
    {
        protected bool _handled;

        protected readonly KeyModifiers Modifiers;

        internal virtual bool Alt { get { return (Modifiers & KeyModifiers.Alt) == KeyModifiers.Alt; } }
        internal bool Control { get { return (Modifiers & KeyModifiers.Control) == KeyModifiers.Control; } }
        internal bool Handled { get { return _handled; } set { _handled = value; } }
        internal virtual bool Shift { get { return (Modifiers & KeyModifiers.Shift) == KeyModifiers.Shift; } }

        internal InputEvent(KeyModifiers modifiers) { Modifiers = modifiers; }
        /// <summary>
        /// Copies the parent's modifiers, so an event derived from another keeps the same modifier
        /// state.
        /// </summary>
        protected InputEvent(InputEvent parent) { Modifiers = parent.Modifiers; }

        internal void SuppressEvent() { _handled = true; }
    }
}
