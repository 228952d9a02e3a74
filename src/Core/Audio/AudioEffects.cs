/*
 * Optional audio effects; None = 0 is the default, and PitchVariation is the only other value.
 */
namespace BELRIRA.Core.Audio
{
	internal enum AudioEffects
	{
		None = 0,
		PitchVariation = 1
	}
}
