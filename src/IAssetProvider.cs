/*
 * Contract for a source of typed assets: initialize it, then fetch one asset by path or enumerate
 * every asset of a type.
 */
using System;

namespace BELRIRA
{
	public interface IAssetProvider
	{
		void Initialize();
		bool TryGetAsset<T>(string path, out T asset) where T : class;
		System.Collections.Generic.IEnumerable<T> GetAll<T>() where T : class;
		Type[] TypesProvided { get; }
	}
}
