/*
 * A byte buffer lent out under a name and given back on Dispose, so work that runs again and
 * again (map and automap decompression, deflate scratch space) reuses one array a name instead of
 * allocating a new one each time. A buffer is taken out of the pool while lent, so two users of
 * one name at once each get their own array. Buffer has exactly the requested length: a pooled
 * array of another length is replaced. A fresh array is all zeros; a reused one keeps the bytes of
 * its last user unless clear is asked for.
 */
using System;
using System.Collections.Generic;

namespace BELRIRA.Core.IO.Compression
{
	internal sealed class SharedBuffer : IDisposable
	{
		private static readonly Dictionary<string, byte[]> _Pool = new Dictionary<string, byte[]>();

		private readonly string _Name;

		internal byte[] Buffer { get; private set; }

		internal SharedBuffer(string name, int size, bool clear = false)
		{
			_Name = name;
			lock (_Pool)
			{
				if (_Pool.TryGetValue(name, out byte[] pooled) && pooled.Length == size)
				{
					_Pool.Remove(name);
					Buffer = pooled;
				}
			}
			if (Buffer == null)
			{
				Buffer = new byte[size];
			}
			else if (clear)
			{
				Array.Clear(Buffer, 0, size);
			}
		}

		public void Dispose()
		{
			if (Buffer == null)
			{
				return;
			}
			lock (_Pool)
			{
				_Pool[_Name] = Buffer;
			}
			Buffer = null;
		}
	}
}
