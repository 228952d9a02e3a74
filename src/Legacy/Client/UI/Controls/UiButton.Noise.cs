/*
 * The rest of UiButton: plays the button's noise through the audio service. This part needs
 * AudioService, so it is built once the audio service is; until then a click is silent.
 */
namespace BELRIRA.Legacy.Client.UI.Controls
{
	internal partial class UiButton
	{
		partial void PlayNoise() => CoreBusServices.Get<AudioService>()?.PlaySoundEffect(Noise);
	}
}
