/*
 * Operation that groups child operations. Each child is bound to the parent's list and updated
 * every frame. The group completes once every child reports complete, and completion clears the
 * list. It blocks input if any child does.
 */
namespace BELRIRA.Core.Modes
{
    using System.Collections.Generic;
    using System.Linq;

    class ConcurrentOperation : AOperation
    {
        private readonly List<AOperation> _Operations = new List<AOperation>();

        /// <summary>
        /// Completion is read from the list itself. Once begun, an empty list counts as complete,
        /// and OnComplete's Clear makes it empty.
        /// </summary>
        internal override bool IsComplete { get { return IsBegun && _Operations.Count == 0; } }
        internal override bool BlockInputMove { get { return _Operations.Any(d => d.BlockInputMove); } }
        internal override bool BlockInputRotate { get { return _Operations.Any(d => d.BlockInputRotate); } }

        internal void Add(AOperation operation)
        {
            _Operations.Add(operation);
        }

        protected override void OnUpdate(double totalSeconds, double frameSeconds)
        {
            // Children are bound here, on their first frame, to the list that owns this operation.
            foreach (AOperation op in _Operations) if (!op.IsInitialized) op.Initialize(Ops);

            bool complete = true;
            foreach (AOperation op in _Operations) if (!op.IsComplete)
                {
                    op.Update(totalSeconds, frameSeconds);
                    complete = false;
                }

            // Complete runs only on a frame when no child needed an update.
            if (complete) Complete();
        }

        protected override void OnComplete()
        {
            _Operations.Clear();
        }
    }
}
