/*
 * Abstract part of a mode, bound once to its parent of type T. Derived classes define their own
 * initialize, dispose and update steps.
 */
namespace BELRIRA.Core.Modes
{
    abstract class ASubmode<T>
    {
        internal T Mode { get; private set; }

        internal ASubmode(T parent)
        {
            Mode = parent;
        }

        internal abstract void Initialize();
        internal abstract void Dispose();
        internal abstract void Update(double totalSeconds, double frameSeconds);
    }
}
