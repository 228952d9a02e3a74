/*
 * The bits of Settings.HelpPrompts, one per help topic the player has already been shown.
 */
namespace BELRIRA.Legacy.Client.UI.Views
{
	internal static class HelpPromptBit
	{
		internal const int None = 0;
		internal const int DungeonExplore = 1 << 0;
	}
}
