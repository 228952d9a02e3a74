/*
 * A control that shows a picture drawn off screen. Before each frame's UI is drawn
 * (EventSink.BeforeDraw), it points the batch at its own render target, the size of the control,
 * and lets the owner's draw function render into it (a 3D view with its own camera); the UI draw
 * then puts that texture over the control's area. The render target is made on the first frame
 * and released with the control.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BELRIRA.Core.Display;
using BELRIRA.Core.UI;

namespace BELRIRA.Legacy.Assets.Constants.GUIDs
{
	internal class RenderTargetControl : AControl
	{
		private readonly Action<DisplayBatch, double> _OnDraw;
		private RenderTarget2D _RenderTarget;

		internal RenderTargetControl(int width, int height, Action<DisplayBatch, double> onDraw)
		{
			Size = new Point(width, height);
			_OnDraw = onDraw;
		}

		internal override void Initialize()
		{
			base.Initialize();
			EventSink.BeforeDraw += BeforeDraw;
		}

		internal override void Dispose()
		{
			EventSink.BeforeDraw -= BeforeDraw;
			_RenderTarget?.Dispose();
			_RenderTarget = null;
			base.Dispose();
		}

		private void BeforeDraw(DisplayBatch batch, double totalSeconds)
		{
			if (!IsVisible) return;

			if (_RenderTarget == null)
				_RenderTarget = batch.GetNewRenderTarget(Width, Height);

			batch.SetRenderTarget(_RenderTarget);
			_OnDraw?.Invoke(batch, totalSeconds);
			batch.SetRenderTarget(null);
		}

		internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			if (!IsInitialized) return;

			if (_RenderTarget != null)
			{
				batch.DrawSpriteTexture2D("sprite", _RenderTarget, new Vector3(position.X, position.Y, 0), new Vector2(Width, Height), new Vector4(0, 0, 1, 1), Color.White, Vector4.Zero);
			}

			base.Draw(batch, position, totalSeconds);
		}
	}
}
