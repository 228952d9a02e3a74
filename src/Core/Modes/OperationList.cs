/*
 * Ordered queue of operations in which only the first is active. Update removes completed ops from
 * the front, binds and updates the active one, and keeps going in the same call while ops complete
 * at once. DoFirst, DoLast and Then insert an op, moving it if it is already listed, and remember
 * its index so that Then chains after it.
 */
namespace BELRIRA.Core.Modes
{
    using System.Collections.Generic;

    class OperationList
    {
        internal delegate void OnOpInitializeHandler(AOperation op);

        private int _IndexOfLastAddedOp;
        private OnOpInitializeHandler _OnOpInitialize;

        private List<AOperation> _Ops = new List<AOperation>();

        internal AOperation ActiveOp
        {
            // Does not remove completed ops. Only HasActiveOp does.
            get { return _Ops.Count > 0 ? _Ops[0] : null; }
        }
        internal bool HasActiveOp
        {
            get
            {
                // Reading this property drops completed ops from the front, so it changes the
                // list.
                while (_Ops.Count > 0 && _Ops[0].IsComplete)
                    _Ops.RemoveAt(0);
                return _Ops.Count != 0;
            }
        }

        internal OperationList(OnOpInitializeHandler onOpInitialize = null)
        {
            _OnOpInitialize = onOpInitialize;
        }

        internal void Dispose()
        {
            Clear();
            _Ops = null;
            _OnOpInitialize = null;
        }
        internal void Clear()
        {
            foreach (var op in _Ops) op.Dispose();
            _Ops.Clear();
        }

        internal OperationList DoFirst(AOperation op)
        {
            if (_Ops.Contains(op)) _Ops.Remove(op);
            _Ops.Insert(0, op);
            _IndexOfLastAddedOp = _Ops.IndexOf(op);
            return this;
        }
        internal OperationList DoLast(AOperation op)
        {
            if (_Ops.Contains(op)) _Ops.Remove(op);
            _Ops.Add(op);
            _IndexOfLastAddedOp = _Ops.IndexOf(op);
            return this;
        }
        internal OperationList Then(AOperation op)
        {
            if (_Ops.Contains(op)) _Ops.Remove(op);
            // After removals, clamps the remembered index so the op goes at the end. On an empty
            // list it becomes -1 and the op goes to index 0. DoFirst(a).Then(b).Then(c) starts the
            // list with a, b, c.
            if (_IndexOfLastAddedOp >= _Ops.Count) _IndexOfLastAddedOp = _Ops.Count - 1;
            _Ops.Insert(_IndexOfLastAddedOp + 1, op);
            _IndexOfLastAddedOp = _Ops.IndexOf(op);
            return this;
        }

        internal void Update(double totalSeconds, double frameSeconds)
        {
            if (HasActiveOp)
            {
                // Run at least once.
                RunOp(ActiveOp, totalSeconds, frameSeconds);

                // Run multiple times through complete ops with no waiting.
                while (ActiveOp.IsComplete)
                {
                    // HasActiveOp removes the completed op before the next one runs.
                    if (!HasActiveOp) break;
                    RunOp(ActiveOp, totalSeconds, frameSeconds);
                }
            }
        }

        private void RunOp(AOperation op, double totalSeconds, double frameSeconds)
        {
            if (!op.IsInitialized)
            {
                op.Initialize(this);
                // The callback sees each op once, after it is bound and before its first update.
                _OnOpInitialize?.Invoke(op);
            }

            op.Update(totalSeconds, frameSeconds);

            // Completed ops are disposed at once but stay in the list until HasActiveOp removes
            // them.
            if (op.IsComplete)
                op.Dispose();
        }
    }
}
