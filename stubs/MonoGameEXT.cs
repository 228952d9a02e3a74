/*
 * Stand-in for two framework members the client was written against (an XNA build with its own
 * *EXT additions) and MonoGame 3.8.6 lacks, added as C# 14 extension members so the calls stay as
 * written. The client project compiles this file by link.
 * - Keyboard.GetKeyFromScancodeEXT: the key a physical key gives under the active keyboard layout.
 *   MonoGame's DesktopGL already reports keys through SDL's layout-mapped key codes, so a key it
 *   reports is that key.
 * - GameWindow.IsBorderlessEXT: MonoGame names it IsBorderless.
 */
namespace Microsoft.Xna.Framework.Input
{
	internal static class KeyboardEXT
	{
		extension(Keyboard)
		{
			public static Keys GetKeyFromScancodeEXT(Keys scancode) => scancode;
		}
	}
}

namespace Microsoft.Xna.Framework
{
	internal static class GameWindowEXT
	{
		extension(GameWindow window)
		{
			public bool IsBorderlessEXT
			{
				get => window.IsBorderless;
				set => window.IsBorderless = value;
			}
		}
	}
}
