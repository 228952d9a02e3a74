/*
 * Mode that builds its view of type T by reflection, passing itself as the only constructor
 * argument, and adds it to the UserInterface. Unloading disposes that view.
 */
namespace BELRIRA.Core.Modes
{
    using UI;

    abstract class AModeWithAView<T> : AMode
        where T : AControl
    {
        internal T View { get; private set; }

        protected override void OnLoadView()
        {
            View = CoreBusServices.Get<UserInterface>().ChildAdd((T)System.Activator.CreateInstance(typeof(T), this));
        }
        protected override void OnUnloadView()
        {
            View?.Dispose();
            View = null;
        }
    }
}
