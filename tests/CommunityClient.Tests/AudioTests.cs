/*
 * Sound effects and music from the file system (the resource folder's silent placeholders in a
 * pack), the FM synthesizer's rendering of a tune (pitch, length, waveform) and the volume rules
 * that music rests on (the glide of the heard level). Sound goes to OpenAL's
 * null device (test.runsettings).
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using BELRIRA;
using BELRIRA.Core.Audio;
using BELRIRA.Core.Audio.FMSynthesis;
using BELRIRA.Core.FileSystem;
using BELRIRA.Legacy.Runtime;
using Microsoft.Xna.Framework;
using Xunit;

namespace CommunityClient.Tests
{
	public class AudioTests
	{
		private const string Wave = @"Audio\Sound\UI\button yes.wav";
		private const string Music = @"Audio\Legacy\128-Theme.mp3";

		/// <summary>
		/// Registers a file system of one uncompressed pack (the format in LPKWriter's header) that
		/// holds the given files of the resource folder, and the bytes "RIFF junk" as junk.wav.
		/// </summary>
		private static void RegisterPack(params string[] names)
		{
			var files = names.Select(n => (Name: n, Data: File.ReadAllBytes(Path.Combine(LoginTests.Resources, n)))).Append((Name: "junk.wav", Data: "RIFF junk"u8.ToArray())).ToArray();

			string path = Path.Combine(Directory.CreateTempSubdirectory("audio-tests").FullName, "common.lpk");
			using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
			{
				writer.Write("LPK1"u8);
				writer.Write(0u);
				writer.Write((uint)(12 + files.Sum(f => f.Data.Length)));
				files.ToList().ForEach(f => writer.Write(f.Data));
				writer.Write7BitEncodedInt(files.Length);
				uint offset = 12;
				foreach (var file in files)
				{
					writer.Write(offset);
					writer.Write((uint)file.Data.Length);
					writer.Write((uint)file.Data.Length);
					writer.Write(0u);
					offset += (uint)file.Data.Length;
				}
				writer.Write7BitEncodedInt(files.Length);
				for (int i = 0; i < files.Length; i++)
				{
					writer.Write(files[i].Name);
					writer.Write(0u);
					writer.Write7BitEncodedInt(i);
				}
			}
			CoreBusServices.Register(LPKFileSystem.Load(new[] { path }), true);
		}

		[Fact]
		public void AWaveInTheFileSystemPlays_AMissingOrBrokenOneParsesToNothing()
		{
			RegisterPack("audio/sound/ui/button yes.wav");

			ASound sound = WaveSound.Parse(Wave);
			Assert.True(sound.Play(true, AudioEffects.PitchVariation, 0.5f));
			Assert.True(sound.IsPlaying);
			sound.Stop();
			Assert.False(sound.IsPlaying);

			Assert.Null(WaveSound.Parse(@"Audio\Sound\UI\nothing.wav"));
			Assert.Null(WaveSound.Parse("junk.wav"));
		}

		[Fact]
		public void MusicEndsUnlessItRepeats_AMissingFileDoesNotPlay()
		{
			RegisterPack("audio/legacy/128-theme.mp3");
			MusicInstance once = new MusicInstance(Music, false), repeating = new MusicInstance(Music, true);

			Assert.True(once.Play(false, AudioEffects.None, 1f));
			Assert.True(repeating.Play(false, AudioEffects.None, 1f));
			for (int i = 0; i < 250 && once.IsPlaying; i++)
			{
				Thread.Sleep(20);
				FrameworkDispatcher.Update();
				once.Update();
				repeating.Update();
			}
			Assert.False(once.IsPlaying);
			Assert.True(repeating.IsPlaying);
			repeating.Dispose();

			Assert.False(new MusicInstance(@"Audio\Legacy\nothing.mp3", true).Play(false, AudioEffects.None, 1f));
		}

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
		public void ATuneNamedByAFileInContentPlaysThatFilesNotes()
		{
			// The FM tracker plays "Test": Content/Test.fm's notes, not the one E that the name spells.
			short[] samples = Render(new FmSound("Test"), FmSound.SampleRate);
			int RisingEdges(int from) => Enumerable.Range(from, 4000).Count(i => samples[i - 1] <= 0 && samples[i] > 0);
			Assert.NotEqual(RisingEdges(1000), RisingEdges(FmSound.SampleRate / 2));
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
	}
}
