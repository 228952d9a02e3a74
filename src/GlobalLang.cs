/*
 * Localized labels shared by several windows: the submit and clear buttons of the contact
 * information window, and the author and update words of an account note.
 */
using BELRIRA.Legacy.Assets.Localization;

namespace BELRIRA
{
	internal static class GlobalLang
	{
		internal static string UIAccJoin() => AutoLocalizeNumbers.Localize(LocIdx.Submit);
		internal static string UIAccRemove() => AutoLocalizeNumbers.Localize(LocIdx.Clear);
		internal static string NoteAddedBy() => AutoLocalizeNumbers.Localize(LocIdx.By);
		internal static string NoteLastMod() => AutoLocalizeNumbers.Localize(LocIdx.Updated);
	}
}
