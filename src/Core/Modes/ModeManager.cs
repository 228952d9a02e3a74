/*
 * Holds the running mode and at most one queued mode. On the next Update the queued mode replaces
 * the current one. The old mode is disposed before the new one is initialized, and then the new
 * mode is updated in the same call.
 */
namespace BELRIRA.Core.Modes
{
    class ModeManager
    {
        private AMode _Mode;
        private AMode _Queued;

        internal AMode Next
        {
            get { return _Queued; }
            set
            {
                // A mode that is replaced while queued is disposed, even though it was never
                // initialized.
                if (_Queued != null)
                {
                    _Queued.Dispose();
                    _Queued = null;
                }
                _Queued = value;
            }
        }
        internal AMode Current
        {
            // Reports the queued mode ahead of the running one, before the switch happens.
            get { return _Queued ?? _Mode; }
            private set
            {
                if (_Mode != null)
                {
                    _Mode.Dispose();
                    _Mode = null;
                }
                _Mode = value;
                _Mode?.Initialize();
            }
        }

        internal void Update(double totalTime, double frameTime)
        {
            SwitchModuleIfQueued();
            Current?.Update(totalTime, frameTime);
        }

        private void SwitchModuleIfQueued()
        {
            if (_Queued == null) return;
            AMode next = _Queued;
            _Queued = null;
            // Goes through the Current setter, which disposes the old mode and initializes this
            // one.
            Current = next;
        }

        internal void Dispose()
        {
            if (_Mode != null) _Mode.Dispose();
            if (_Queued != null) _Queued.Dispose();
        }
    }
}
