/*
 * A piece of music: the mp3 file of that name in the client's file system (LPKFileSystem),
 * decoded by NLayer as it streams. Play starts it from the beginning; at its end it starts over
 * while Repeat is set, else it stops and IsPlaying turns false. A name the file system lacks
 * plays nothing (Play answers false).
 */
using System;
using System.IO;
using BELRIRA.Core.Extensions;
using BELRIRA.Core.FileSystem;
using Microsoft.Xna.Framework.Audio;
using NLayer;

namespace BELRIRA.Legacy.Runtime
{
	internal class MusicInstance : ASound
	{
		private readonly string _Name;
		private MpegFile _Mpeg;
		private readonly float[] _Decoded = new float[StreamSamples];

		internal bool Repeat { get; set; }

		internal MusicInstance(string name, bool loops)
		{
			_Name = name;
			Repeat = loops;
		}

		protected override bool Start(bool overlap, float pitch)
		{
			if (_Mpeg == null)
			{
				byte[] bytes = CoreBusServices.Get<LPKFileSystem>(true)?.GetFileBytes(_Name);
				if (bytes == null)
				{
					KernelEx.WriteLine($"MusicInstance: no music file '{_Name}'.", ConsoleColor.Yellow);
					return false;
				}
				_Mpeg = new MpegFile(new MemoryStream(bytes));
			}
			else
			{
				_Mpeg.Position = 0;
			}
			return StartStream(_Mpeg.SampleRate, _Mpeg.Channels == 2 ? AudioChannels.Stereo : AudioChannels.Mono, pitch);
		}

		internal override int ReadSamples(short[] samples)
		{
			int count = _Mpeg.ReadSamples(_Decoded, 0, samples.Length);
			if (count == 0 && Repeat)
			{
				_Mpeg.Position = 0;
				count = _Mpeg.ReadSamples(_Decoded, 0, samples.Length);
			}
			for (int i = 0; i < count; i++)
			{
				samples[i] = (short)(Math.Clamp(_Decoded[i], -1f, 1f) * short.MaxValue);
			}
			return count;
		}

		public override void Dispose()
		{
			base.Dispose();
			_Mpeg?.Dispose();
			_Mpeg = null;
		}
	}
}
