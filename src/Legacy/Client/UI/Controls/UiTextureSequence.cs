/*
 * An animation of the running game's art, as a QuarizaAnimationData describes it: its frames are
 * the images PathPrefix-NN.png (GameSafe.TexturePath), NN being each entry of Anim in turn, and
 * Start the entry shown first. Each frame stays gameFramesPerFrame game frames, 60 to a second as
 * the legacy game counted them. A repeating sequence loops over the whole of Anim; one that does
 * not plays on to the last entry and then disposes of itself, so a particle left on the user
 * interface goes once played. The images are loaded when first drawn, and the control takes the
 * size of the first frame it shows; a frame whose image is missing draws nothing.
 */
using System;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.UI;
using BELRIRA.Legacy.Assets.OriginalGame;
using BELRIRA.Legacy.Systems;

namespace BELRIRA.Legacy.Client.UI.Controls
{
	internal class UiTextureSequence : AControl
	{
		internal const double GameFramesPerSecond = 60;

		private readonly QuarizaAnimationData _Data;
		private readonly double _SecondsPerFrame;
		private readonly bool _Repeat;
		private IBelriraTexture[] _Textures;
		private double _Seconds;

		/// <summary>
		/// The entry of Anim shown now.
		/// </summary>
		internal int FrameIndex { get; private set; }

		internal UiTextureSequence(QuarizaAnimationData sequenceData, int gameFramesPerFrame = 8, bool repeat = true)
		{
			_Data = sequenceData;
			_SecondsPerFrame = gameFramesPerFrame / GameFramesPerSecond;
			_Repeat = repeat;
			FrameIndex = _Data.Anim.Length == 0 ? 0 : _Data.Start % _Data.Anim.Length;
		}

		internal override void Update(double totalSeconds, double frameSeconds)
		{
			base.Update(totalSeconds, frameSeconds);
			if (!IsInitialized || IsDisposed || _Data.Anim.Length == 0)
				return;

			_Seconds += frameSeconds;
			int start = _Data.Start % _Data.Anim.Length;
			int played = (int)Math.Floor(_Seconds / _SecondsPerFrame + 1e-9);

			if (!_Repeat && start + played >= _Data.Anim.Length)
			{
				Dispose();
				return;
			}

			FrameIndex = (start + played) % _Data.Anim.Length;
		}

		internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			if (!IsInitialized) return;

			if (_Textures == null)
				LoadTextures();

			IBelriraTexture texture = _Textures.Length > 0 ? _Textures[FrameIndex] : null;
			if (texture != null)
				batch.DrawUI(texture, new Vector3(position.X, position.Y, 0), new Vector2(texture.LocalWidth, texture.LocalHeight));

			base.Draw(batch, position, totalSeconds);
		}

		/// <summary>
		/// The frames' images, on the first draw; the control takes the size of the first shown.
		/// </summary>
		private void LoadTextures()
		{
			_Textures = new IBelriraTexture[_Data.Anim.Length];
			for (int i = 0; i < _Textures.Length; i++)
				_Textures[i] = BelriraTexture.FromFile(GameSafe.TexturePath($"{_Data.PathPrefix}-{_Data.Anim[i]:D2}.png"));

			IBelriraTexture first = _Textures.Length > 0 ? _Textures[FrameIndex] : null;
			if (first != null)
				Size = new Point(first.LocalWidth, first.LocalHeight);
		}
	}
}
