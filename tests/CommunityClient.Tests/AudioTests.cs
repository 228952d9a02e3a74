/*
 * The FM synthesizer's rendering of a tune (pitch, length, waveform) and the volume rules that
 * music rests on (the glide of the heard level, the clamp of Volume).
 */
using System;
using System.Linq;
using BELRIRA.Core.Audio;
using BELRIRA.Core.Audio.FMSynthesis;
using Xunit;

namespace CommunityClient.Tests
{
	public class AudioTests
	{
		private static short[] Render(FmSound sound, int count)
		{
			short[] samples = new short[count];
			sound.ReadSamples(samples);
			return samples;
		}

		/// <summary>
		/// Rising zero crossings in one second of the note, after its attack.
		/// </summary>
		private static int RisingEdgesInASecond(string tune)
		{
			short[] samples = Render(new FmSound(tune), 2 * FmSound.SampleRate);
			return Enumerable.Range(1000, FmSound.SampleRate).Count(i => samples[i - 1] <= 0 && samples[i] > 0);
		}

		[Fact]
		public void ANoteSoundsAtItsPitch_A4Is440HzAndAnOctaveUpDoublesIt()
		{
			Assert.InRange(RisingEdgesInASecond("a1"), 439, 441);
			Assert.InRange(RisingEdgesInASecond(">a1"), 879, 881);
			Assert.InRange(RisingEdgesInASecond("o3 c1"), 130, 132);
		}

		[Fact]
		public void ANoteLastsItsLength_ThenTheRestIsSilentAndTheTuneLoops()
		{
			// At tempo 120 an eighth lasts a quarter of a second.
			short[] samples = Render(new FmSound("t120 c8 r8"), FmSound.SampleRate);
			int eighth = FmSound.SampleRate / 4;

			Assert.Contains(samples[(eighth - 2000)..eighth], s => Math.Abs((int)s) > 10000);
			Assert.All(samples[eighth..(2 * eighth)], s => Assert.Equal(0, s));
			Assert.Contains(samples[(2 * eighth)..(3 * eighth)], s => Math.Abs((int)s) > 10000);
		}

		[Fact]
		public void TheWaveformShapesTheSamples()
		{
			FmSound sound = new FmSound("c1");
			short[] sustain = Render(sound, 20000)[1000..19000];
			Assert.Contains(sustain, s => s < 0);

			sound = new FmSound("c1") { Waveform = EFmWaveform.SineHalf };
			sustain = Render(sound, 20000)[1000..19000];
			Assert.DoesNotContain(sustain, s => s < 0);
			Assert.Contains(sustain, s => s > 20000);

			sound = new FmSound("c1") { Waveform = EFmWaveform.Square };
			sustain = Render(sound, 20000)[1000..19000];
			Assert.Equal(new[] { -26213, 26213 }, sustain.Select(s => (int)s).Distinct().Order());
		}

		[Fact]
		public void AVolumeChangeGlides_IncreasingOrDecreasingUntilReachedThenStationary()
		{
			FmSound sound = new FmSound("c");
			sound.Volume = 0.5f;
			Assert.Equal(VolumeState.Increasing, sound.VolumeState);
			sound.Update();
			Assert.Equal(VolumeState.Increasing, sound.VolumeState);
			for (int i = 0; i < 20; i++)
			{
				sound.Update();
			}
			Assert.Equal(VolumeState.Stationary, sound.VolumeState);

			sound.Volume = 0.2f;
			Assert.Equal(VolumeState.Decreasing, sound.VolumeState);
			for (int i = 0; i < 20; i++)
			{
				sound.Update();
			}
			Assert.Equal(VolumeState.Stationary, sound.VolumeState);
		}

		[Fact]
		public void VolumeStaysWithinZeroAndOne()
		{
			FmSound sound = new FmSound("c") { Volume = 1.5f };
			Assert.Equal(1f, sound.Volume);
			sound.Volume = -1f;
			Assert.Equal(0f, sound.Volume);
		}
	}
}
