/*
 * Waveform shapes for the FM synthesizer, implicitly numbered 0 to 7 in declared order.
 */
namespace BELRIRA.Core.Audio.FMSynthesis
{
	internal enum EFmWaveform
	{
		Sine,
		SineHalf,
		SineAbsolute,
		SineSaw,
		PulseSine,
		PulseSineAbsolute,
		Square,
		DerivedSquare
	}
}
