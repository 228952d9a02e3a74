/*
 * View that shows the FM tracker's current waveform name in a label and draws an oscilloscope of
 * the song's channel buffer. Each DrawBefore rebuilds a 200 by 80 pixel array. It finds a falling
 * zero crossing so the trace holds still, samples half the buffer across the width, and fills the
 * vertical gaps between neighbouring points. Draw then places the texture.
 */
namespace BELRIRA.Core.Modes.ModesFM
{
    using Assets;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using UI;
    using UI.Controls;

    class ModeFMTrackerView : AModeView<ModeFMTracker>
    {
        private BelriraTexture _Texture;
        private Label _Label;

        private uint[] _TextureData;

        public ModeFMTrackerView(ModeFMTracker mode)
            : base(mode)
        {
            _Label = ChildAdd(16, 4, new Label(200, 84, string.Empty, false));
        }

        internal override void Update(double totalSeconds, double frameSeconds)
        {
            base.Update(totalSeconds, frameSeconds);

            _Label.Caption = string.Format("<outline>{0}", Mode.Song.Waveform);
        }

        internal override void DrawBefore(IUIDisplayBatch batch, Point position, double totalSeconds)
        {
            int width = 200;
            int height = 80;

            // The texture and its pixel array are created on the first draw and reused after that.
            if (_Texture == null)
            {
                _Texture = new BelriraTexture("buffer", 0, CoreBusServices.Get<GameKernel>().GraphicsDevice, width, height);
                _TextureData = new uint[width * height];
            }
            
            // All pixels are cleared each frame, so only the current trace is shown.
            Array.Clear(_TextureData, 0, _TextureData.Length);
            short[] buffer = Mode.Song.BufferChannel;
            // Starting each trace at the trigger index makes every frame begin at the same phase
            // of the wave.
            int trigger = FindTrigger(buffer);
            int previousY = 0;
            // Half the buffer is spread across the width. For example, with 1000 samples
            // stepFactor is 500, so x = 100 reads index 250 past the trigger.
            float stepFactor = buffer.Length / 2f;
            for (int x = 0; x < width; x++)
            {
                int bufferIndex = (int)(x * (stepFactor / width));
                // The modulo wraps reads that run past the end of the buffer back to its start.
                // Adding short.MaxValue shifts a sample of 0 to 32767.
                int value = buffer[(bufferIndex + trigger) % buffer.Length] + short.MaxValue;
                // Scales to the texture height and flips it so that positive samples are higher. A
                // value of 32767 gives 39.99, which truncates to 39, so y = 40. The largest sample
                // gives y = 0, and short.MinValue gives 79.
                int y = height - 1 - (int)(value * (height / (float)ushort.MaxValue));

                _TextureData[y * width + x] = 0xFFFFFFFF;
                // Fills the pixels in this column between this point and the previous one with
                // grey, so steep slopes draw as a continuous line. Column 0 has no previous point.
                if (x > 0)
                {
                    if (y < previousY)
                    {
                        for (int j = y + 1; j < previousY; j++)
                            _TextureData[j * width + x] = 0xFFAAAAAA;
                    }
                    else if (y > previousY)
                    {
                        for (int j = previousY; j < y; j++)
                            _TextureData[j * width + x] = 0xFFAAAAAA;
                    }
                }
                previousY = y;
            }
            _Texture.SetData(_TextureData);

            base.DrawBefore(batch, position, totalSeconds);
        }

        /// <summary>
        /// Returns the first index where a positive sample is followed by zero or less, or 0 if
        /// there is none.
        /// </summary>
        private int FindTrigger(short[] buffer)
        {
            for (int i = 0; i < buffer.Length - 1; i++)
            {
                if (buffer[i] > 0 && buffer[i + 1] <= 0)
                {
                    return i;
                }
            }
            return 0;
        }

        internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
        {
            base.Draw(batch, position, totalSeconds);
            // Drawn after base.Draw, at a fixed offset of 16,16.
            batch.DrawUI(_Texture, new Vector3(16, 16, 0));
        }
    }
}
