/*
 * Orders the static hooks Reflections.Invoke finds by a fixed key, the full name of the declaring
 * type and then the method name (ordinal), so the hooks run in the same order on every start,
 * whatever order the assemblies list their types in.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BELRIRA.Core.Meta
{
	internal sealed class CallPriorityComparer : IComparer<MethodInfo>
	{
		public int Compare(MethodInfo x, MethodInfo y)
		{
			int byType = string.CompareOrdinal(x.DeclaringType?.FullName, y.DeclaringType?.FullName);
			return byType != 0 ? byType : string.CompareOrdinal(x.Name, y.Name);
		}
	}
}
