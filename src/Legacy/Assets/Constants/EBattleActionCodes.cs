/*
 * Byte codes for steps in a battle action stream, implicitly numbered 0 to 7.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	internal enum EBattleActionCodes : byte 
	{
		RoundEnds,
		HealthUpdate,
		Message,
		Pause,
		Sound,
		Particle,
		FloatingText,
		HighlightActiveMobile
	}
}
