/*
 * The service bus: one live service per registration type, reachable from anywhere by type. The
 * rules, as the callers use them:
 * - Register<T> files the service under typeof(T) and returns it, so one instance can be filed
 *   under several types. A live service already filed under T stays unless overwriteExisting is
 *   true.
 * - Unregister<T> takes the live service off typeof(T). With leaveGhost (the default) it stays
 *   reachable as T's ghost, so late readers of a disposed service (views closing after a logout)
 *   still find it; false drops it and any ghost of T. Unregistering a missing service does nothing.
 * - Get<T> returns the service filed under T, else any service assignable to T (GameKernel for
 *   CoreKernel); live services first, then, when useGhosts is true, ghosts the same way. Per-frame
 *   and dispose calls pass useGhosts false so they never touch a dead service. A miss returns null
 *   quietly unless optional is false, which writes a warning to the console.
 * - ServiceExists<T> looks at live services only, as Get does.
 * - TotalSeconds and FrameSeconds are the game time the kernel hands to Tick every frame.
 */
using System;
using System.Collections.Generic;
using BELRIRA.Core.Extensions;

namespace BELRIRA
{
    /// <summary>
    /// Registry of the client's services, looked up by type.
    /// </summary>
    internal static class CoreBusServices
    {
        #region PRIVATE_VARIABLES

        private static readonly object _Lock = new object();

        private static readonly Dictionary<Type, object> _Services = new Dictionary<Type, object>();

        private static readonly Dictionary<Type, object> _Ghosts = new Dictionary<Type, object>();

        #endregion

        #region STATIC_PROPERTIES

        /// <summary>
        /// Game time in seconds since the kernel started.
        /// </summary>
        internal static double TotalSeconds { get; private set; }

        /// <summary>
        /// Seconds the current frame covers.
        /// </summary>
        internal static double FrameSeconds { get; private set; }

        #endregion

        #region STATIC_FUNCTIONS

        /// <summary>
        /// Sets the game time; the kernel calls it once per frame before anything reads it.
        /// </summary>
        internal static void Tick(double totalSeconds, double frameSeconds)
        {
            TotalSeconds = totalSeconds;
            FrameSeconds = frameSeconds;
        }

        /// <summary>
        /// Files a service under typeof(T).
        /// </summary>
        /// <returns>The service passed in, for fluent calls.</returns>
        internal static T Register<T>(T service, bool overwriteExisting = false)
            where T : class
        {
            lock (_Lock)
            {
                if (overwriteExisting || !_Services.ContainsKey(typeof(T)))
                {
                    _Services[typeof(T)] = service;
                }
            }
            return service;
        }

        /// <summary>
        /// Takes the service filed under typeof(T) off the bus, leaving it as a ghost if asked.
        /// </summary>
        internal static void Unregister<T>(bool leaveGhost = true)
            where T : class
        {
            lock (_Lock)
            {
                if (_Services.Remove(typeof(T), out object service) && leaveGhost)
                {
                    _Ghosts[typeof(T)] = service;
                }
                if (!leaveGhost)
                {
                    _Ghosts.Remove(typeof(T));
                }
            }
        }

        /// <summary>
        /// Gets the service of type T.
        /// </summary>
        /// <param name="useGhosts">Whether an unregistered service left as a ghost may answer.</param>
        /// <param name="optional">False writes a warning when no service answers.</param>
        /// <returns>The service, or null.</returns>
        internal static T Get<T>(bool useGhosts = true, bool optional = true)
            where T : class
        {
            T service;
            lock (_Lock)
            {
                service = Find<T>(_Services) ?? (useGhosts ? Find<T>(_Ghosts) : null);
            }
            if (service == null && !optional)
            {
                KernelEx.WriteLine($"CoreBusServices: no service of type {typeof(T)}.", ConsoleColor.Yellow);
            }
            return service;
        }

        /// <summary>
        /// Whether a live service answers to type T.
        /// </summary>
        internal static bool ServiceExists<T>()
            where T : class
        {
            lock (_Lock)
            {
                return Find<T>(_Services) != null;
            }
        }

        private static T Find<T>(Dictionary<Type, object> services)
            where T : class
        {
            if (services.TryGetValue(typeof(T), out object exact))
            {
                return (T)exact;
            }
            foreach (object service in services.Values)
            {
                if (service is T match)
                {
                    return match;
                }
            }
            return null;
        }

        #endregion
    }
}
