namespace BELRIRA.Core.Modes
{
    using UI;

    abstract class AMode
    {
        internal readonly OperationList Ops;

        protected AMode()
        {
            Ops = new OperationList(null);
        }

        internal void Initialize()
        {
            OnLoadView();
            OnInitialize();
        }

        internal void Dispose()
        {
            OnDispose();
            OnUnloadView();
        }

        internal void Update(double totalSeconds, double frameSeconds)
        {
            // Exposed for derived classes.
            OnUpdate(totalSeconds, frameSeconds);

            // Run synchronous game logic through Operation List.
            Ops.Update(totalSeconds, frameSeconds);

            // Allow execution to process event code each frame in absence of an active operation.
            if (Ops.HasActiveOp)
            {
                Ops.Update(totalSeconds, frameSeconds); // Run again after executing initial frame so any upcoming operations can perform first frame logic.
                return;
            }

            NoOpUpdate();
        }

        protected virtual void OnInitialize() { }
        protected virtual void OnDispose() { }

        protected virtual void OnLoadView() { }
        protected virtual void OnUnloadView() { }

        protected virtual void OnUpdate(double totalSeconds, double frameSeconds) { }
        protected virtual void NoOpUpdate() { }

        protected virtual void EnableControls()
        {
            var gui = CoreBusServices.Get<UserInterface>();
            for (int i = 0; i < gui.OpenControls.Count; i++)
                gui.OpenControls[i].IsEnabled = true;
        }
        protected virtual void DisableControls()
        {
            var gui = CoreBusServices.Get<UserInterface>();
            for (int i = 0; i < gui.OpenControls.Count; i++)
                gui.OpenControls[i].IsEnabled = false;
        }
    }
}
