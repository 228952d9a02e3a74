/*
 * The localized string sets a sheet looks a description up in by index: the attribute, spell and
 * skill descriptions (each a file of lines under localization, one line per stat, spell or skill).
 */
using BELRIRA.Legacy.Assets.Localization;

namespace BELRIRA.Legacy.Assets.Constants
{
	internal static class QuestStringType
	{
		internal const int Stats = LocIdx.AttrDescriptions;
		internal const int Magic = LocIdx.SpellDescriptions;
		internal const int Skills = LocIdx.SkillDescriptions;
	}
}
