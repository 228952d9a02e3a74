/*
 * A sound effect: the wav file of that name in the client's file system (LPKFileSystem), read by
 * MonoGame's SoundEffect (PCM 8/16/24-bit, float or ADPCM). Parse gives null for a name the file
 * system lacks or bytes that are no wave it reads (or when there is no audio device), so the
 * caller plays nothing. Each Play is an instance of its own, at the volume and pitch asked, and may
 * overlap the ones still sounding; finished instances are let go at the next Play.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BELRIRA.Core.Extensions;
using BELRIRA.Core.FileSystem;
using Microsoft.Xna.Framework.Audio;

namespace BELRIRA.Legacy.Runtime
{
	internal sealed class WaveSound : ASound
	{
		private readonly SoundEffect _Effect;
		private readonly List<SoundEffectInstance> _Instances = new List<SoundEffectInstance>();

		private WaveSound(SoundEffect effect)
		{
			_Effect = effect;
		}

		internal static ASound Parse(string name)
		{
			byte[] bytes = CoreBusServices.Get<LPKFileSystem>(true)?.GetFileBytes(name);
			if (bytes == null)
			{
				KernelEx.WriteLine($"WaveSound: no sound file '{name}'.", ConsoleColor.Yellow);
				return null;
			}

			try
			{
				using (MemoryStream stream = new MemoryStream(bytes))
				{
					return new WaveSound(SoundEffect.FromStream(stream));
				}
			}
			catch (Exception e)
			{
				KernelEx.WriteLine($"WaveSound: '{name}' does not play: {e.Message}", ConsoleColor.Yellow);
				return null;
			}
		}

		internal override bool IsPlaying => _Instances.Exists(i => i.State == SoundState.Playing);

		protected override bool Start(bool overlap, float pitch)
		{
			_Instances.RemoveAll(i =>
			{
				if (i.State != SoundState.Stopped)
				{
					return false;
				}
				i.Dispose();
				return true;
			});
			if (!overlap)
			{
				Stop();
			}

			SoundEffectInstance instance = _Effect.CreateInstance();
			instance.Volume = Volume;
			instance.Pitch = pitch;
			instance.Play();
			_Instances.Add(instance);
			return true;
		}

		internal override void Stop()
		{
			_Instances.ForEach(i => i.Stop());
		}

		public override void Dispose()
		{
			_Instances.ForEach(i => i.Dispose());
			_Instances.Clear();
			_Effect.Dispose();
		}
	}
}
