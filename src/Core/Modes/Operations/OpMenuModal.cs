/*
 * Modal menu operation that blocks movement and rotation input while it is listed. It stores the
 * width, the count to show at once and the initial index it was given. Its begin, update and
 * complete overrides are empty.
 */
namespace BELRIRA.Core.Modes.Operations
{
    class OpMenuModal : AOperation
    {
        private int _InitialMenuIndex;
        private int _ShowAtOnce;
        private int _Width;

        internal override bool BlockInputMove { get { return true; } }
        internal override bool BlockInputRotate { get { return true; } }

        protected OpMenuModal(int width, int showAtOnce = -1, int initialMenuIndex = -1)
        {
            _Width = width;
            _ShowAtOnce = showAtOnce;
            _InitialMenuIndex = initialMenuIndex;
        }

        protected override void OnBegin()
        {
        }
        protected override void OnComplete()
        {
        }
        protected override void OnUpdate(double totalSeconds, double frameSeconds)
        {
        }
    }
}
