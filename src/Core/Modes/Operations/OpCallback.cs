/*
 * Operation that runs its action, if any, when it begins and completes in that same update, so the
 * next op can start right away.
 */
namespace BELRIRA.Core.Modes.Operations
{
    using System;

    class OpCallback : AOperation
    {
        private readonly Action _Action;

        public OpCallback(Action action)
        {
            _Action = action;
        }

        protected override void OnBegin()
        {
            _Action?.Invoke();
            Complete();
        }
    }
}
