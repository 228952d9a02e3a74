/*
 * A small FM synthesizer that plays a tune written as text, looping, as a mono 44.1 kHz stream.
 * A tune is given as its text or by its name: the text of the file Content/NAME.fm (the tracker
 * plays "Test"). The text is read left to right, case ignored; any other character is skipped:
 *   c d e f g a b   a note, then optionally # or + (sharp) or - (flat), a length, a dot (x1.5)
 *   r               a rest, with a length and dot as a note
 *   oN  < >         octave N (4 at first, a4 = 440 Hz), one octave down, one octave up
 *   lN              the length of notes written without one (4 at first)
 *   tN              tempo, quarter notes a minute (120 at first)
 * A length N is a 1/N note: at tempo 120 a quarter (4) lasts half a second. Each note is one
 * carrier of shape Waveform whose phase a sine modulator of the same frequency bends by up to
 * ModulationIndex of a cycle (small enough that the phase never runs backward, so each period
 * keeps one rising edge); the note rises over AttackSamples and falls to silence over its last
 * ReleaseSamples, so it fills exactly its length. BufferChannel holds the last samples rendered,
 * for the tracker's scope.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BELRIRA.Legacy.Runtime;
using Microsoft.Xna.Framework.Audio;

namespace BELRIRA.Core.Audio.FMSynthesis
{
	internal class FmSound : ASound
	{
		internal const int SampleRate = 44100;
		private const int AttackSamples = 220;
		private const int ReleaseSamples = 441;
		private const double ModulationIndex = 0.15;
		private const double Amplitude = 0.8;

		private readonly List<(double Frequency, int Length)> _Notes = new List<(double, int)>();
		private int _Note;
		private int _NoteSample;
		private double _Carrier;
		private double _Modulator;

		internal EFmWaveform Waveform { get; set; }

		internal short[] BufferChannel { get; } = new short[StreamSamples];

		internal FmSound(string tune)
		{
			string file = Path.Combine("Content", tune + ".fm");
			string text = (File.Exists(file) ? File.ReadAllText(file) : tune).ToLowerInvariant();
			int octave = 4, length = 4, tempo = 120;
			int i = 0;
			while (i < text.Length)
			{
				char c = text[i++];
				int semitone = c switch { 'c' => 0, 'd' => 2, 'e' => 4, 'f' => 5, 'g' => 7, 'a' => 9, 'b' => 11, _ => -1 };
				if (semitone >= 0 || c == 'r')
				{
					if (semitone >= 0 && i < text.Length && (text[i] == '#' || text[i] == '+' || text[i] == '-'))
					{
						semitone += text[i++] == '-' ? -1 : 1;
					}
					int noteLength = ReadNumber(text, ref i, length);
					double seconds = 60.0 / tempo * 4 / noteLength;
					if (i < text.Length && text[i] == '.')
					{
						i++;
						seconds *= 1.5;
					}
					double frequency = semitone >= 0 ? 440.0 * Math.Pow(2, octave - 4 + (semitone - 9) / 12.0) : 0;
					_Notes.Add((frequency, (int)(seconds * SampleRate)));
				}
				else if (c == 'o')
				{
					octave = ReadNumber(text, ref i, octave);
				}
				else if (c == '<' || c == '>')
				{
					octave += c == '>' ? 1 : -1;
				}
				else if (c == 'l')
				{
					length = ReadNumber(text, ref i, length);
				}
				else if (c == 't')
				{
					tempo = ReadNumber(text, ref i, tempo);
				}
			}
		}

		/// <summary>
		/// The number written at i, moving i past it; a missing or zero number keeps the current value.
		/// </summary>
		private static int ReadNumber(string text, ref int i, int current)
		{
			int start = i;
			while (i < text.Length && char.IsDigit(text[i]))
			{
				i++;
			}
			return i > start && int.TryParse(text.AsSpan(start, i - start), out int value) && value > 0 ? value : current;
		}

		internal bool Play(bool overlap) => Play(overlap, AudioEffects.None, Volume);

		protected override bool Start(bool overlap, float pitch)
		{
			_Note = 0;
			_NoteSample = 0;
			_Carrier = 0;
			_Modulator = 0;
			return StartStream(SampleRate, AudioChannels.Mono, pitch);
		}

		internal override int ReadSamples(short[] samples)
		{
			if (_Notes.Count == 0)
			{
				return 0;
			}

			for (int i = 0; i < samples.Length; i++)
			{
				(double frequency, int length) = _Notes[_Note];
				samples[i] = frequency > 0 ? Voice(frequency, length) : (short)0;
				if (++_NoteSample >= length)
				{
					_NoteSample = 0;
					_Note = (_Note + 1) % _Notes.Count;
					_Carrier = 0;
					_Modulator = 0;
				}
			}
			Array.Copy(samples, BufferChannel, Math.Min(samples.Length, BufferChannel.Length));
			return samples.Length;
		}

		private short Voice(double frequency, int length)
		{
			double envelope = Math.Min(1.0, Math.Min(_NoteSample / (double)AttackSamples, (length - _NoteSample) / (double)ReleaseSamples));
			double phase = _Carrier + ModulationIndex * envelope * Math.Sin(2 * Math.PI * _Modulator);
			_Carrier = (_Carrier + frequency / SampleRate) % 1.0;
			_Modulator = (_Modulator + frequency / SampleRate) % 1.0;
			return (short)(Shape(Waveform, phase - Math.Floor(phase)) * envelope * Amplitude * short.MaxValue);
		}

		/// <summary>
		/// The carrier's value at phase p (0 to 1 over a period), from -1 to 1.
		/// </summary>
		private static double Shape(EFmWaveform waveform, double p)
		{
			double sine = Math.Sin(2 * Math.PI * p);
			switch (waveform)
			{
				case EFmWaveform.SineHalf:
					return p < 0.5 ? sine : 0;
				case EFmWaveform.SineAbsolute:
					return Math.Abs(sine);
				case EFmWaveform.SineSaw:
					return p % 0.5 < 0.25 ? Math.Abs(sine) : 0;
				case EFmWaveform.PulseSine:
					return p < 0.5 ? Math.Sin(4 * Math.PI * p) : 0;
				case EFmWaveform.PulseSineAbsolute:
					return p < 0.5 ? Math.Abs(Math.Sin(4 * Math.PI * p)) : 0;
				case EFmWaveform.Square:
					return p < 0.5 ? 1 : -1;
				case EFmWaveform.DerivedSquare:
					return p < 0.5 ? Math.Exp(-16 * p) : -Math.Exp(-16 * (1 - p));
				default:
					return sine;
			}
		}
	}
}
