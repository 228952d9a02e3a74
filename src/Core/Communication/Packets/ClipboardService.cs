/*
 * Reads the system clipboard's text through SDL, which MonoGame's window already runs on; a
 * clipboard holding no text gives an empty string.
 */
using SDL2;

namespace BELRIRA.Core.Communication.Packets
{
	internal static class ClipboardService
	{
		internal static string GetText()
		{
			return SDL.SDL_GetClipboardText() ?? string.Empty;
		}
	}
}
