/*
 * Mode that creates an FM sound and plays it as music while the mode runs, then stops the music on
 * dispose. Each W press moves the sound to its next waveform.
 */
namespace BELRIRA.Core.Modes.ModesFM
{
    using Assets;
    using Audio.FMSynthesis;
    using Input;
    using Microsoft.Xna.Framework.Input;

    class ModeFMTracker : AModeWithAView<ModeFMTrackerView>
    {
        internal FmSound Song { get; private set; }

        protected override void OnInitialize()
        {
            Song = new FmSound("Test");
            CoreBusServices.Get<AudioService>().PlayMusicFM(Song);
        }

        protected override void OnDispose()
        {
            CoreBusServices.Get<AudioService>().StopMusic();
        }

        protected override void OnUpdate(double totalSeconds, double frameSeconds)
        {
            var input = CoreBusServices.Get<IInput>();
            // The Escape check runs first. If it reports the key as handled, the W check is
            // skipped.
            if (!input.HandleKeyboardEvent(KeyboardEvent.Press, Keys.Escape)
                && input.HandleKeyboardEvent(KeyboardEvent.Press, Keys.W))
            {
                int next = (int)Song.Waveform + 1;
                // If, for example, the last defined waveform is 3, next is 4, which is not
                // defined, so the waveform wraps back to Sine.
                if (System.Enum.IsDefined(typeof(EFmWaveform), next))
                    Song.Waveform = (EFmWaveform)next;
                else
                    Song.Waveform = EFmWaveform.Sine;
            }
        }
    }
}
