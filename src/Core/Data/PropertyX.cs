/*
 * A property value that is either stored or computed: it holds a plain value, or a function that
 * is asked each time the value is read. Both convert implicitly, so a control's flag can be set
 * with "IsVisible = false" or with "IsVisible = (Func<bool>)(() => _Page > 1)", and read as a
 * plain bool wherever one is expected.
 */
using System;

namespace BELRIRA.Core.Data
{
	internal readonly struct PropertyX<T>
	{
		private readonly T _Value;
		private readonly Func<T> _Getter;

		internal PropertyX(T value)
		{
			_Value = value;
			_Getter = null;
		}

		internal PropertyX(Func<T> getter)
		{
			_Value = default;
			_Getter = getter;
		}

		/// <summary>
		/// The function's answer when one is set, else the stored value.
		/// </summary>
		internal T Value => _Getter != null ? _Getter() : _Value;

		public static implicit operator PropertyX<T>(T value) => new PropertyX<T>(value);

		public static implicit operator PropertyX<T>(Func<T> getter) => new PropertyX<T>(getter);

		public static implicit operator T(PropertyX<T> property) => property.Value;

		public override string ToString() => Value?.ToString() ?? string.Empty;
	}
}
