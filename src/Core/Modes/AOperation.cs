/*
 * Base for a step of game logic run by an OperationList. Initialize must come first to bind the
 * list, because Update reads Ops.ActiveOp. The first Update runs OnBegin once. Later calls run
 * OnUpdate only while this op is the list's active op and is not complete. Derived classes finish
 * by calling Complete.
 */
namespace BELRIRA.Core.Modes
{
    using Assets;
    using Core.Utilities;
    using Audio;

    abstract class AOperation
    {
        internal static bool ConfigShowDebugMessages;

        internal bool IsBegun { get; private set; }
        internal virtual bool IsComplete { get; private set; }
        internal bool IsInitialized { get; private set; }
        internal virtual bool BlockInputMove { get { return false; } }
        internal virtual bool BlockInputRotate { get { return false; } }

        protected OperationList Ops { get; private set; }

        internal void Initialize(OperationList ops)
        {
            Ops = ops;
            IsInitialized = true;
        }

        internal void Dispose()
        {
            OnDispose();
        }

        internal void Update(double totalSeconds, double frameSeconds)
        {
            // OnBegin runs on the first Update whether or not this op is the list's active op.
            if (!IsBegun && !IsComplete)
            {
                if (ConfigShowDebugMessages)
                    Tracer.Debug(string.Format("Begin {0}", GetType()));
                OnBegin();
                IsBegun = true;
            }

            // An op that completes inside OnBegin skips OnUpdate in that same call, because
            // IsComplete is checked again here.
            if (Ops.ActiveOp == this && !IsComplete)
                OnUpdate(totalSeconds, frameSeconds);
        }

        /// <summary>
        /// IsComplete is set before OnComplete, so overrides already see the op as finished.
        /// </summary>
        protected void Complete()
        {
            if (ConfigShowDebugMessages) Tracer.Debug(string.Format("Complete {0}", GetType()));
            IsComplete = true;
            OnComplete();
        }

        protected void PlaySound(string name)
        {
            CoreBusServices.Get<AudioService>().PlaySound(name, AudioEffects.None, 1);
        }

        protected virtual void OnUpdate(double totalSeconds, double frameSeconds) { }
        protected virtual void OnBegin() { }
        protected virtual void OnComplete() { }
        protected virtual void OnDispose() { }
    }
}
