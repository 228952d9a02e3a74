/*
 * Reports a fixed DPI scale of 1 on both axes.
 */
using Microsoft.Xna.Framework;
namespace BELRIRA.Core.Utilities {
	internal static class DpiUtility {
		internal static Vector2 GetSystemDpiScalar() {
			return new Vector2(1.0f, 1.0f);
		}
	}
}
