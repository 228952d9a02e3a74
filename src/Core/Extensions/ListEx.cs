/*
 * Moves an item of a list to a place given as an index into the list as it stands, the item still
 * in it: the item lands just before the element that was at that index (at the end for Count), as
 * a stack puts a child before one sibling or after another.
 */
using System.Collections.Generic;

namespace BELRIRA.Core.Extensions
{
	internal static class ListEx
	{
		internal static void Move<T>(this List<T> list, T item, int index)
		{
			int from = list.IndexOf(item);
			list.RemoveAt(from);
			list.Insert(from < index ? index - 1 : index, item);
		}
	}
}
