using System;
using System.Collections.Generic;

namespace BELRIRA.Assets
{
    /// <summary>
    /// BELRIRA only loads textures
    /// </summary>
    internal class CoreTextureProvider : IAssetProvider
    {
        private readonly Type[] _Types = new Type[] { typeof(BelriraTexture) };
        public Type[] TypesProvided { get { return _Types; } }

        private readonly Dictionary<string, BelriraTexture> _Assets = new Dictionary<string, BelriraTexture>();

        public virtual void Initialize()
        {
        }

        public bool TryGetAsset<T>(string path, out T asset) where T : class
        {
            if (typeof(T) == typeof(BelriraTexture) &&
                TryGetBelriraTexture(path, out BelriraTexture _asset))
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
            if (typeof(T) == typeof(BelriraTexture))
            {
                foreach (BelriraTexture asset in _Assets.Values)
                {
                    yield return asset as T;
                }
            }
        }

        internal CoreTextureProvider AddAsset(string name, BelriraTexture asset)
        {
            _Assets[name.ToLowerInvariant()] = asset;
            return this;
        }

        private bool TryGetBelriraTexture(string path, out BelriraTexture texture)
        {
            if (_Assets.TryGetValue(path, out BelriraTexture _texture))
            {
                texture = _texture;
                return true;
            }
            texture = null;
            return false;
        }
    }
}
