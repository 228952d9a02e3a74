/*
 * A black cover for changes of scene. CreateFadeToBlack darkens the screen over the fade time,
 * holds it black for the hold time, then runs the action (typically loading the next mode) and
 * stays black. CreateFadeFromBlack takes over from any screen fader still open, waits the start
 * delay, brightens over the fade time, runs the action and closes. A quick fade takes a third of
 * the time. A message (Html.Build markup) is shown centred, in the given area or the covered one,
 * as opaque as the cover. With a parent the cover spans that control; else the whole screen. It
 * sits on the top layer and takes the mouse, so nothing behind it is clicked during a change.
 */
using System;
using Microsoft.Xna.Framework;
using BELRIRA.Core.UI.Text;

namespace BELRIRA.Core.UI.Controls
{
	internal class Fader : AControl
	{
		private const float DefaultFadeSeconds = 0.75f;

		private readonly bool _ToBlack;
		private readonly Action _Action;
		private readonly float _DelaySeconds;
		private readonly float _FadeSeconds;
		private readonly float _HoldSeconds;
		private readonly RenderedText _Message;
		private readonly Rectangle? _MessageArea;
		private double _StartSeconds = -1;
		private bool _ActionDone;
		private float _Alpha;

		internal override bool HandlesMouseInput => true;
		internal override bool WillExpandToFitContents => false;

		private Fader(bool toBlack, Action action, float delaySeconds, float? fadeSeconds, float holdSeconds, string message, Rectangle? messageArea, bool quickFade)
		{
			_ToBlack = toBlack;
			_Action = action;
			_DelaySeconds = delaySeconds;
			_FadeSeconds = (fadeSeconds ?? DefaultFadeSeconds) / (quickFade ? 3f : 1f);
			_HoldSeconds = holdSeconds;
			_Message = string.IsNullOrEmpty(message) ? null : new RenderedText(message, messageArea?.Width ?? 320);
			_MessageArea = messageArea;
			_Alpha = toBlack ? 0f : 1f;
			Layer = UILayer.Top;
		}

		internal static Fader CreateFadeToBlack(Action action, float? fadeSeconds = null, float holdSeconds = 0f, string message = null, Rectangle? messageArea = null, bool quickFade = false)
		{
			return Add(new Fader(true, action, 0f, fadeSeconds, holdSeconds, message, messageArea, quickFade), null);
		}

		internal static Fader CreateFadeFromBlack(Action action = null, float startDelay = 0f, float? fadeSeconds = null, string message = null, Rectangle? messageArea = null, bool quickFade = false, AControl parent = null)
		{
			if (parent == null)
				CoreBusServices.Get<UserInterface>().RemoveControl<Fader>();
			return Add(new Fader(false, action, startDelay, fadeSeconds, 0f, message, messageArea, quickFade), parent);
		}

		private static Fader Add(Fader fader, AControl parent)
		{
			if (parent != null)
			{
				fader.Size = parent.Size;
				return parent.ChildAdd(0, 0, fader);
			}

			var ui = CoreBusServices.Get<UserInterface>();
			fader.Size = new Point(ui.Width, ui.Height);
			return ui.ChildAdd(0, 0, fader);
		}

		internal override void Update(double totalSeconds, double frameSeconds)
		{
			base.Update(totalSeconds, frameSeconds);
			if (IsDisposed) return;

			if (_StartSeconds < 0)
				_StartSeconds = totalSeconds;
			float t = (float)(totalSeconds - _StartSeconds) - _DelaySeconds;
			float done = _FadeSeconds <= 0f ? 1f : MathHelper.Clamp(t / _FadeSeconds, 0f, 1f);

			if (_ToBlack)
			{
				_Alpha = done;
				if (!_ActionDone && t >= _FadeSeconds + _HoldSeconds)
				{
					_ActionDone = true;
					_Action?.Invoke();
				}
			}
			else
			{
				_Alpha = 1f - done;
				if (done >= 1f)
				{
					Dispose();
					_Action?.Invoke();
				}
			}
		}

		internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			if (!IsInitialized) return;

			DrawRectFilled(batch, new Rectangle(position.X, position.Y, Width, Height), Color.Black * _Alpha, false);
			if (_Message != null)
			{
				Rectangle area = _MessageArea ?? new Rectangle(position.X, position.Y, Width, Height);
				var at = new Vector2(area.X + (area.Width - _Message.Width) / 2, area.Y + (area.Height - _Message.Height) / 2);
				_Message.Draw(batch, at, 1f, _Alpha);
			}

			base.Draw(batch, position, totalSeconds);
		}
	}
}
