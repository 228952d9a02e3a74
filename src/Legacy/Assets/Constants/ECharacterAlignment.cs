/*
 * Character alignment byte; Max equals Chaos (1), the last real value, for range checks.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	public enum ECharacterAlignment : byte
	{
		Harmony = 0,
		Chaos = 1,
		Max = 1,
	}
}
