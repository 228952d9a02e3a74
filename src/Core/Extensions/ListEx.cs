/*
 * Moves an item of a list so that it ends up at the given index (a stack's child order).
 */
using System.Collections.Generic;

namespace BELRIRA.Core.Extensions
{
	internal static class ListEx
	{
		internal static void Move<T>(this List<T> list, T item, int index)
		{
			list.Remove(item);
			list.Insert(index, item);
		}
	}
}
