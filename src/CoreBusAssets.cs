/*
 * Keeps a registry that maps each asset type to the providers able to supply it. Register
 * initializes a provider and files it under every type it lists. GetAsset and GetAll query the
 * providers for the exact requested type, newest registration first, so a later provider overrides
 * an earlier one for the same path. GetAsset can fall back once to the asset named backup.
 * Unregister removes a provider and drops any type left without providers.
 */
using System;
using System.Collections.Generic;
using BELRIRA.Core.Utilities;

namespace BELRIRA
{
    /// <summary>
    /// Interface for loading generic extendable functionality that works on Core Bus Data.
    /// </summary>
    internal static class CoreBusAssets
    {
        #region CONSTANTS

        public const string AssetNameBackup = "backup";

        #endregion

        #region PRIVATE_VARIABLES

        /// <summary>
        /// Maps from type to a list of asset providers.
        /// </summary>
        private static readonly Dictionary<Type, List<IAssetProvider>> _Providers
            = new Dictionary<Type, List<IAssetProvider>>();

        #endregion

        #region STATIC_FUNCTIONS

        /// <summary>
        /// Gets an asset that is of or derived from the given asset type.
        /// </summary>
        /// <typeparam name="T">Type of the asset to return.</typeparam>
        /// <param name="path">Search path for the asset.</param>
        /// <param name="criticalErrorOnDoesNotExist">Whether or not to trigger a critical error if fetching fails.</param>
        /// <param name="allowBackup">Whether or not to allow fetching the "backup" asset.</param>
        /// <returns>The newly fetched asset.</returns>
        internal static T GetAsset<T>(string path, bool criticalErrorOnDoesNotExist = true, bool allowBackup = false)
            where T : class
        {
            // Paths are lowercased with the invariant culture, so providers are always asked for
            // lowercase keys whatever casing the caller used.
            path = path.ToLowerInvariant();
            Type type = typeof(T);
            // The key is typeof(T) itself, so a provider is asked only if it listed exactly T in
            // TypesProvided.
            if (_Providers.TryGetValue(type, out List<IAssetProvider> providers))
            {
                // Walks from the end so the most recently registered provider is tried first.
                for (int i = providers.Count - 1; i >= 0; i--)
                {
                    if (providers[i].TryGetAsset<T>(path, out T asset))
                    {
                        return asset;
                    }
                }
            }
            // The critical log runs before any backup attempt, so it is written even when the
            // backup succeeds.
            if (criticalErrorOnDoesNotExist)
            {
                Tracer.Critical($"Attempted to get {type} at path {path},"
                    + " but no asset provider provides this asset.");
            }
            if (allowBackup && path != AssetNameBackup)
            {
                // The recursive call passes false for both flags, so it goes one level deep, logs
                // nothing on failure and returns null. The path check stops backup from being
                // requested as its own backup.
                return GetAsset<T>(AssetNameBackup, false, false);
            }
            return null;

        }

        /// <summary>
        /// Gets all assets of or derived from the given asset type.
        /// </summary>
        /// <typeparam name="T">Type of the assets to return.</typeparam>
        /// <returns>Enumerable object for all loaded assets with the given derived type.</returns>
        internal static IEnumerable<T> GetAll<T>()
            where T : class
        {
            // Being an iterator, this runs nothing until enumeration starts. Providers are taken
            // newest first, and each one's results are yielded in that provider's own order.
            Type t = typeof(T);
            if (_Providers.TryGetValue(t, out List<IAssetProvider> providers))
            {
                for (int i = providers.Count - 1; i >= 0; i--)
                {
                    IAssetProvider provider = providers[i];
                    foreach (T p in provider.GetAll<T>())
                    {
                        yield return p;
                    }
                }
            }
        }

        /// <summary>
        /// Allows providing new assets.
        /// </summary>
        /// <param name="provider">Asset provider to be initialized and registered.</param>
        internal static void Register(IAssetProvider provider)
        {
            // Initialize runs on every call, even for a provider that is already registered. The
            // Contains check only prevents duplicate list entries per type.
            provider.Initialize();
            foreach (Type t in provider.TypesProvided)
            {
                if (!_Providers.ContainsKey(t))
                {
                    _Providers[t] = new List<IAssetProvider>();
                }
                if (!_Providers[t].Contains(provider))
                {
                    _Providers[t].Add(provider);
                }
            }
        }

        /// <summary>
        /// Removes a provider from the list of asset providers.
        /// </summary>
        /// <param name="provider">Asset provider being removed.</param>
        internal static void Unregister(IAssetProvider provider)
        {
            foreach (Type t in provider.TypesProvided)
            {
                if (_Providers.TryGetValue(t, out List<IAssetProvider> providers))
                {
                    // Removes by reference equality. A type left with no providers is removed so
                    // later lookups simply miss.
                    providers.RemoveAll(o => o == provider);
                    if (providers.Count == 0)
                    {
                        _Providers.Remove(t);
                    }
                }
            }
        }

        /// <summary>
        /// Gets an asset provider given its implementing interface type.
        /// </summary>
        /// <typeparam name="T">Self interface type of the provider.</typeparam>
        /// <returns>The asset provider if it has been registered, default otherwise.</returns>
        internal static T GetAssetProvider<T>()
            where T : IAssetProvider
        {
            // Returns the first provider implementing T in dictionary enumeration order, which is
            // not guaranteed. Returns default when no registered provider matches.
            foreach (List<IAssetProvider> providers in _Providers.Values)
            {
                foreach (IAssetProvider provider in providers)
                {
                    if (provider is T coreProv)
                    {
                        return coreProv;
                    }
                }
            }
            return default;
        }

        #endregion
    }
}
