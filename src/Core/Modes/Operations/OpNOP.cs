/*
 * Operation that completes on its first OnUpdate, which runs when it is the active op.
 */
namespace BELRIRA.Core.Modes.Operations
{
    class OpNOP : AOperation
    {
        protected override void OnUpdate(double totalSeconds, double frameSeconds)
        {
            Complete();
        }
    }
}
