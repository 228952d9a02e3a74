/*
 * A sound AudioService plays: a sound effect (WaveSound) or a stream (MusicInstance, FmSound).
 * Play takes the volume (clamped to 0..1), skips a spam-checked play that comes within SpamSeconds
 * of the last one, and gives AudioEffects.PitchVariation a random pitch within PitchVariation of
 * an octave; with no audio device it answers false and plays nothing. A stream is fed to a
 * DynamicSoundEffectInstance from ReadSamples, 16-bit PCM, StreamBuffers buffers ahead, topped up
 * by Update; it ends when ReadSamples gives nothing and the queue runs dry. Its heard level fades
 * in from silence when it starts and glides to Volume when Volume changes: VolumeState says which
 * way it is moving, FadeStep per Update, and is Stationary once the level has reached Volume.
 */
using System;
using BELRIRA.Core.Audio;
using BELRIRA.Core.Extensions;
using BELRIRA.Core.Utilities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace BELRIRA.Legacy.Runtime
{
	internal abstract class ASound : IDisposable
	{
		internal const int StreamSamples = 4096;
		private const int StreamBuffers = 3;
		private const float FadeStep = 0.05f;
		private const float PitchVariation = 0.1f;
		private const double SpamSeconds = 0.1;

		private float _Volume = 1f;
		private float _Level;
		private double _LastStarted = double.NegativeInfinity;

		private DynamicSoundEffectInstance _Stream;
		private short[] _Samples;
		private byte[] _Bytes;
		private bool _Drained;

		internal float Volume
		{
			get { return _Volume; }
			set
			{
				_Volume = MathHelper.Clamp(value, 0f, 1f);
				VolumeState = _Level < _Volume ? VolumeState.Increasing : _Level > _Volume ? VolumeState.Decreasing : VolumeState.Stationary;
			}
		}

		internal VolumeState VolumeState { get; private set; }

		internal virtual bool IsPlaying => _Stream != null && _Stream.State == SoundState.Playing && !(_Drained && _Stream.PendingBufferCount == 0);

		/// <param name="overlap">A sound effect may sound over its earlier plays; false stops them first. A stream always starts again from its beginning.</param>
		/// <returns>Whether the sound started.</returns>
		internal bool Play(bool overlap, AudioEffects effect, float volume, bool spamCheck = false)
		{
			double now = CoreBusServices.TotalSeconds;
			if (spamCheck && now - _LastStarted < SpamSeconds)
			{
				return false;
			}

			Volume = volume;
			float pitch = effect == AudioEffects.PitchVariation ? (Randoms.NextFloat() * 2f - 1f) * PitchVariation : 0f;
			try
			{
				if (!Start(overlap, pitch))
				{
					return false;
				}
			}
			catch (NoAudioHardwareException e)
			{
				KernelEx.WriteLine($"ASound: no audio device, nothing plays ({e.Message}).", ConsoleColor.Yellow);
				return false;
			}
			_LastStarted = now;
			return true;
		}

		protected abstract bool Start(bool overlap, float pitch);

		/// <summary>
		/// Starts the stream from the first samples ReadSamples gives, fading in from silence.
		/// </summary>
		protected bool StartStream(int sampleRate, AudioChannels channels, float pitch)
		{
			if (_Stream == null)
			{
				_Stream = new DynamicSoundEffectInstance(sampleRate, channels);
				_Samples = new short[StreamSamples];
				_Bytes = new byte[StreamSamples * sizeof(short)];
			}
			else
			{
				_Stream.Stop();
			}
			_Stream.Pitch = pitch;
			_Drained = false;
			_Level = 0f;
			Volume = _Volume;
			_Stream.Volume = _Level;
			Feed();
			_Stream.Play();
			return true;
		}

		/// <summary>
		/// The next samples of a stream (interleaved when stereo); 0 at its end.
		/// </summary>
		internal virtual int ReadSamples(short[] samples) => 0;

		internal void Update()
		{
			if (VolumeState == VolumeState.Increasing)
			{
				_Level = Math.Min(_Volume, _Level + FadeStep);
			}
			else if (VolumeState == VolumeState.Decreasing)
			{
				_Level = Math.Max(_Volume, _Level - FadeStep);
			}
			if (_Level == _Volume)
			{
				VolumeState = VolumeState.Stationary;
			}

			if (_Stream != null)
			{
				_Stream.Volume = _Level;
				Feed();
			}
		}

		private void Feed()
		{
			while (!_Drained && _Stream.PendingBufferCount < StreamBuffers)
			{
				int count = ReadSamples(_Samples);
				if (count == 0)
				{
					_Drained = true;
					return;
				}
				Buffer.BlockCopy(_Samples, 0, _Bytes, 0, count * sizeof(short));
				_Stream.SubmitBuffer(_Bytes, 0, count * sizeof(short));
			}
		}

		internal virtual void Stop()
		{
			_Stream?.Stop();
		}

		public virtual void Dispose()
		{
			_Stream?.Dispose();
			_Stream = null;
		}
	}
}
