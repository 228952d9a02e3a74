using System;
using System.Collections.Generic;
using System.IO;
using BELRIRA.Assets.Fonts;
using BELRIRA.Core.UI.Interfaces;

namespace BELRIRA.Assets
{
    internal class CoreFontProvider : IAssetProvider
    {
        private readonly Type[] _Types = new Type[] { typeof(IFont) };
        public Type[] TypesProvided { get { return _Types; } }

        /// <summary>
        /// Maps alternate font names to the names of loaded fonts
        /// </summary>
        private Dictionary<string, string> _FontMapping = new Dictionary<string, string>();

        /// <summary>
        /// Loaded and usable fonts keyed by lower-case name
        /// </summary>
        private readonly Dictionary<string, IFont> _Assets = new Dictionary<string, IFont>();

        internal CoreFontProvider(string backupFontBinFile = null)
        {
            if (backupFontBinFile != null)
            {
                AddAsset("backup", new BelriraFontYs(File.ReadAllBytes(backupFontBinFile), 7, 5, 8, 94, 94).AddHash().FinalizeFont());
            }
        }

        public virtual void Initialize()
        {
        }

        public virtual bool TryGetAsset<T>(string path, out T asset) where T : class
        {
            if (typeof(T) == typeof(IFont) &&
                TryGetAsset(path, out IFont _asset))
            {
                // The below expression always returns a value. If the type T represents a value type, then the as operator will generate a value by
                // performing a boxing conversion; if the type T represents a reference type, then the generated value is a null reference
                asset = _asset as T;
                return true;
            }
            asset = default(T);
            return false;
        }

        public IEnumerable<T> GetAll<T>() where T : class
        {
            if (typeof(T) == typeof(IFont))
            {
                foreach (IFont asset in _Assets.Values)
                {
                    yield return asset as T;
                }
            }
        }

        /// <summary>
        /// Map a resource name to a name that can be used as the engine sees fit
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="mappedName"></param>
        public void MapFontName(string resourceName, string mappedName)
        {
            _FontMapping[mappedName] = resourceName;
        }

        /// <summary>
        /// Undo a name map operation added previously
        /// </summary>
        /// <param name="mappedName"></param>
        public void UnmapFontName(string mappedName)
        {
            if (_FontMapping.ContainsKey(mappedName))
            {
                _FontMapping.Remove(mappedName);
            }
        }

        internal CoreFontProvider AddAsset(string name, IFont asset)
        {
            _Assets[name.ToLowerInvariant()] = asset;
            return this;
        }

        private bool TryGetAsset(string path, out IFont asset)
        {
            if (_FontMapping.TryGetValue(path, out string mappedPath))
            {
                path = mappedPath;
            }
            if (_Assets.TryGetValue(path, out IFont _asset))
            {
                asset = _asset;
                return true;
            }
            asset = null;
            return false;
        }
    }
}
