using System;
using System.Collections.Generic;
using BELRIRA.Core.Display;

namespace BELRIRA.Assets
{
    internal class CoreEffectStateProvider : IAssetProvider
    {
        private readonly Type[] _Types = new Type[] { typeof(EffectState) };
        public Type[] TypesProvided { get { return _Types; } }

        private readonly Dictionary<string, EffectState> _Assets = new Dictionary<string, EffectState>();

        public virtual void Initialize()
        { }

        public bool TryGetAsset<T>(string path, out T asset) where T : class
        {
            if (typeof(T) == typeof(EffectState) &&
                TryGetAsset(path, out EffectState _asset))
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
            if (typeof(T) == typeof(EffectState))
            {
                foreach (EffectState asset in _Assets.Values)
                {
                    yield return asset as T;
                }
            }
        }

        internal CoreEffectStateProvider AddAsset(string name, EffectState asset)
        {
            _Assets[name.ToLowerInvariant()] = asset;
            return this;
        }

        private bool TryGetAsset(string path, out EffectState asset)
        {
            if (_Assets.TryGetValue(path, out EffectState _asset))
            {
                asset = _asset;
                return true;
            }
            asset = null;
            return false;
        }
    }
}
