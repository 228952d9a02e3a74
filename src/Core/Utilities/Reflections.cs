/*
 * Locates, creates and calls into types found by reflection across the assemblies listed in
 * Assemblies. Compile must run first, because every other method walks Assemblies, which stays
 * null until it is set. Invoke scans every type for a public static method with a given name,
 * orders the matches with CallPriorityComparer and calls each one. Name lookups go through
 * GetTypeCache, which builds one TypeCache per assembly on first use and keeps it in _TypeCaches.
 * Each cache holds two TypeTables, one keyed by short name and one by full name, and each table
 * answers both case-sensitive and case-insensitive queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BELRIRA.Core.Extensions;
using BELRIRA.Core.Meta;
using BELRIRA.Core.Utilities;
namespace BELRIRA.Core.Utilities {
	internal static class Reflections {
		public static Assembly[] Assemblies { get; set; }
		public static Assembly Assembly { get; private set; }
		public static void Compile() {
			Assembly = Assembly.GetEntryAssembly();
			var list = new List<Assembly>();
			var myA = Assembly.GetExecutingAssembly();
			list.Add(myA);
			Assemblies = list.ToArray();
		}
		public static void Invoke(string method) {
			KernelEx.WriteLine($"Invoking {method}() ...", ConsoleColor.Cyan);
			var calls = new List<MethodInfo>();
			for (var i = 0; i < Assemblies.Length; i++) {
				foreach (var type in Assemblies[i].GetTypes()) {
					// GetMethod by name alone throws AmbiguousMatchException when a type has
					// several public static overloads with this name, which aborts the whole scan.
					var info = type.GetMethod(method, BindingFlags.Static | BindingFlags.Public);
					if (info != null) {
						calls.Add(info);
					}
				}
			}
			// Sorting happens before any call so hooks from all assemblies run in the comparer's
			// order; List.Sort is unstable, so hooks the comparer ranks equal may run in any
			// order.
			calls.Sort(new CallPriorityComparer());
			for (var i = 0; i < calls.Count; i++) {
				// A null target suits static methods, and null arguments mean every hook must take
				// no parameters; an exception from one hook escapes here and the remaining hooks
				// are not run.
				calls[i].Invoke(null, null);
			}
		}
		public static TypeCache GetTypeCache(Assembly asm) {
			if (asm == null) {
				if (_NullCache == null) {
					_NullCache = new TypeCache(null);
				}
				return _NullCache;
			}
			_TypeCaches.TryGetValue(asm, out var cache);
			if (cache == null) {
				_TypeCaches[asm] = cache = new TypeCache(asm);
			}
			return cache;
		}
		public static Type FindTypeByFullName(string fullName) {
			return FindTypeByFullName(fullName, true);
		}
		public static Type FindTypeByFullName(string fullName, bool ignoreCase) {
			Type t = null;
			// The loop stops at the first assembly that yields a match, so earlier entries in
			// Assemblies win when two define the same name; the fallback below indexes
			// Assemblies[0], which needs at least one entry.
			for (var i = 0; t == null && i < Assemblies.Length; i++) {
				t = GetTypeCache(Assemblies[i]).GetTypeByFullName(fullName, ignoreCase);
			}
			if (t == null) {
				t = GetTypeCache(Assemblies[0]).GetTypeByFullName(fullName, ignoreCase);
			}
			return t;
		}
		public static Type FindTypeByName(string name) {
			return FindTypeByName(name, true);
		}
		public static Type FindTypeByName(string name, bool ignoreCase) {
			Type t = null;
			for (var i = 0; t == null && i < Assemblies.Length; i++) {
				t = GetTypeCache(Assemblies[i]).GetTypeByName(name, ignoreCase);
			}
			if (t == null) {
				t = GetTypeCache(Assemblies[0]).GetTypeByName(name, ignoreCase);
			}
			return t;
		}
		internal static T Create<T>(string name, params object[] args) {
			var type = FindTypeByFullName(name);
			if (type == null) {
				Tracer.Warn($"Could not create object of type {name}.");
				return default(T);
			}
			return Create<T>(type, args);
		}
		internal static T Create<T>(Type type, params object[] args) {
			try {
				// Including NonPublic lets internal and private constructors be chosen; Activator
				// matches args to a constructor, and when none fits it throws into the catch
				// below, which logs and falls through to default(T).
				var obj = Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, args, null);
				if (obj is T t) {
					return t;
				}
			} catch(Exception e) {
				Tracer.Warn($"Does type {type} have an internal constructor? {e}");
			}
			Tracer.Warn($"Could not create object of type {type}.");
			return default(T);
		}
		internal static List<Type> FindTypes(string nsWithin, Type baseType, bool includeBaseType = false) {
			var types = new List<Type>();
			for (var i = 0; i < Assemblies.Length; i++) {
				// Namespace.Contains is a substring test, so nsWithin "UI" also matches a
				// namespace such as "Game.GUIKit"; types in the global namespace are skipped.
				var matches = Assemblies[i].GetTypes().Where(t => t.IsClass && baseType.IsAssignableFrom(t) && !t.IsAbstract && t.Namespace != null && t.Namespace.Contains(nsWithin));
				foreach (var match in matches) {
					if (match == baseType && !includeBaseType) {
						continue;
					}
					types.Add(match);
				}
			}
			return types;
		}
		internal static List<Type> FindNestedTypes(Type typeWithin, Type baseType, bool includeBaseType = false) {
			var types = new List<Type>();
			var matches = typeWithin.GetNestedTypes(BindingFlags.NonPublic).Where(t => t.IsClass && baseType.IsAssignableFrom(t) && !t.IsAbstract && t.Namespace != null);
			foreach (var match in matches) {
				if (match == baseType && !includeBaseType) {
					continue;
				}
				types.Add(match);
			}
			return types;
		}
		#region Internals 
		public class TypeCache {
			private Type[] _Types;
			private TypeTable _Names;
			private TypeTable _FullNames;
			public Type[] Types => _Types;
			public TypeTable Names => _Names;
			public TypeTable FullNames => _FullNames;
			public Type GetTypeByName(string name, bool ignoreCase) {
				return _Names.Get(name, ignoreCase);
			}
			public Type GetTypeByFullName(string fullName, bool ignoreCase) {
				return _FullNames.Get(fullName, ignoreCase);
			}
			public TypeCache(Assembly asm = null) {
				if (asm == null) {
					_Types = Type.EmptyTypes;
				} else {
					_Types = asm.GetTypes();
				}
				_Names = new TypeTable(_Types.Length);
				_FullNames = new TypeTable(_Types.Length);
				for (var i = 0; i < _Types.Length; i++) {
					var type = _Types[i];
					// Add overwrites, so of two types sharing a short name only the later one in
					// _Types stays findable by it; the case-insensitive table also merges names
					// that differ only in case.
					_Names.Add(type.Name, type);
					_FullNames.Add(type.FullName, type);
				}
			}
		}
		public class TypeTable {
			private Dictionary<string, Type> _Sensitive;
			private Dictionary<string, Type> _Insensitive;
			public void Add(string key, Type type) {
				_Sensitive[key] = type;
				_Insensitive[key] = type;
			}
			public Type Get(string key, bool ignoreCase) {
				Type type;
				if (ignoreCase) {
					_Insensitive.TryGetValue(key, out type);
				} else {
					_Sensitive.TryGetValue(key, out type);
				}
				return type;
			}
			public TypeTable(int capacity) {
				_Sensitive = new Dictionary<string, Type>(capacity);
				_Insensitive = new Dictionary<string, Type>(capacity, StringComparer.OrdinalIgnoreCase);
			}
		}
		private static Dictionary<Assembly, TypeCache> _TypeCaches = new Dictionary<Assembly, TypeCache>();
		private static TypeCache _NullCache;
		#endregion
	}
}
