/*
 * Operation that blocks movement and rotation input and completes once the summed frame times
 * reach the requested seconds.
 */
namespace BELRIRA.Core.Modes.Operations
{
    class OpPause : AOperation
    {
        private readonly double _SecondsToWait;
        private double _SecondsElapsed;

        internal override bool BlockInputMove { get { return true; } }
        internal override bool BlockInputRotate { get { return true; } }

        public OpPause(double seconds)
        {
            _SecondsToWait = seconds;
            _SecondsElapsed = 0;
        }

        protected override void OnUpdate(double totalSeconds, double frameSeconds)
        {
            // With 0.5 seconds at 0.2 per frame, the sums are 0.2, 0.4 and 0.6, so it completes on
            // the third update.
            _SecondsElapsed += frameSeconds;
            if (_SecondsElapsed >= _SecondsToWait)
                Complete();
        }
    }
}
