/*
 * Tracks frame rate from per-frame delta times: the latest rate, a moving average over recent
 * samples, and running frame and time totals.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
namespace BELRIRA.Core.Utilities {
	internal class FpsCounter {
		public const int MAXIMUM_SAMPLES = 60;
		private readonly Queue<float> _sampleBuffer = new Queue<float>();
		public long TotalFrames { get; private set; }
		public float TotalSeconds { get; private set; }
		public float AverageFramesPerSecond { get; private set; }
		public float CurrentFramesPerSecond { get; private set; }

		public void Update(float deltaTime) {
			// A zero delta is skipped, which keeps infinity out of the rate and the average.
			if (deltaTime == 0) {
				return;
			}
			CurrentFramesPerSecond = 1.0f / deltaTime;
			_sampleBuffer.Enqueue(CurrentFramesPerSecond);
			// The window keeps twice the current rate, capped at 60 samples: at 20 fps (delta
			// 0.05) only the newest 40 samples are kept.
			var fc = CurrentFramesPerSecond*2f < MAXIMUM_SAMPLES ? CurrentFramesPerSecond*2f : MAXIMUM_SAMPLES;
			while (_sampleBuffer.Count > 1 && _sampleBuffer.Count > (int)fc) {
				_sampleBuffer.Dequeue();
			}
			AverageFramesPerSecond = _sampleBuffer.Average(i => i);
			TotalFrames++;
			TotalSeconds += deltaTime;
		}
	}
}
