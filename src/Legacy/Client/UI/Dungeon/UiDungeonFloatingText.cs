/*
 * Shows a short-lived coloured text label centred on another control, styled by battle-text
 * category. The label pops in, settles, holds, then shrinks away while drifting upward, and
 * finally removes itself. Create builds the label and hands it to the UI service. Draw then drives
 * the whole animation from the frame time, treating the first drawn frame as time zero, and
 * disposes the control once the 43/60-second total has passed.
 */
using System;

using Microsoft.Xna.Framework;

using BELRIRA.Assets;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Text;
using BELRIRA.Core.Utilities;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Legacy.Client.UI.Dungeon
{
	internal class UiDungeonFloatingText : AControl
	{
		/// <summary>
		/// Rendered text whose measured size becomes the control's size; it stays null for
		/// categories the constructor's switch does not handle.
		/// </summary>
		private readonly RenderedText _Label;

		/// <summary>
		/// Frame time of the first Draw call; zero means the animation has not started yet.
		/// </summary>
		private Double _TimeOrigin = 0;
		private Single _TimeAlive = 0f;

		/// <summary>
		/// Phase lengths in seconds at 60 frames per second are 7, 10, 18 and 8 frames, summing to
		/// the 43 of TweenTotal, so the last phase ends exactly when the control is disposed.
		/// </summary>
		private const Single TweenIn = 7 / 60f;
		private const Single TweenTo = 10 / 60f;
		private const Single TweenStay = 18 / 60f;
		private const Single TweenOut = 8 / 60f;
		private const Single TweenTotal = 43 / 60f;

		internal static void Create(AControl anchor, EBattleTextColor type, String text)
		{
			if (anchor == null)
				return;

			UserInterface ui = CoreBusServices.Get<UserInterface>();
			UiDungeonFloatingText t = new UiDungeonFloatingText(type, text);
			// A control with no size, such as one whose category left _Label null, is disposed
			// instead of added, so Draw never runs without a label.
			if (t.Width > 0 && t.Height > 0)
				t.StartAnimation(ui, anchor);
			else
				t.Dispose();
		}

		private UiDungeonFloatingText(EBattleTextColor type, String text)
			: base()
		{
			this.Layer = UILayer.Top;

			// Each category picks only a span style; every label shares the same 200-wide layout
			// and flags.
			switch (type)
			{
				case EBattleTextColor.Physical:
				case EBattleTextColor.PhysicalCritical:
					this._Label = new RenderedText(Html.Build(Html.Span("f44"), text), 200, true, false);
					break;

				case EBattleTextColor.Magic:
				case EBattleTextColor.MagicCritical:
					this._Label = new RenderedText(Html.Build(Html.Span("4a4"), text), 200, true, false);
					break;

				case EBattleTextColor.Heal:
					this._Label = new RenderedText(Html.Build(Html.Span("77f"), text), 200, true, false);
					break;

				case EBattleTextColor.StatusNeutral:
				case EBattleTextColor.StatusBeneficial:
				case EBattleTextColor.StatusHarmful:
					this._Label = new RenderedText(Html.Build(Html.Span("aaa"), text), 200, true, false);
					break;

				case EBattleTextColor.ManaRestore:
					this._Label = new RenderedText(Html.Build(Html.Span("f7f"), text), 200, true, false);
					break;
			}

			if (this._Label != null)
			{
				this.Width = this._Label.Width;
				this.Height = this._Label.Height;
			}
		}
		private void StartAnimation(UserInterface ui, AControl anchor)
		{
			// Places the control at the anchor's on-screen centre, e.g. an anchor at (100, 40)
			// sized 32 by 16 gives (116, 48).
			ui.ChildAdd<UiDungeonFloatingText>(anchor.ScreenX + anchor.Width / 2, anchor.ScreenY + anchor.Height / 2, this);
		}
		internal override void Draw(IUIDisplayBatch batch, Point position, Double totalSeconds)
		{
			if (this._TimeOrigin == 0)
				this._TimeOrigin = totalSeconds;
			// Example: 0.2 s after the first frame falls in the second phase, since 7/60 ≈ 0.117 ≤
			// 0.2 < 17/60 ≈ 0.283, with 0.083 s of its 0.167 s elapsed.
			this._TimeAlive = (Single)(totalSeconds - this._TimeOrigin);

			// Tween In
			if (this._TimeAlive < UiDungeonFloatingText.TweenIn)
			{
				// Grows both axes from zero towards 1.5 times full size.
				Single scl = 1.5f * Tweens.QuadraticOut(this._TimeAlive, UiDungeonFloatingText.TweenIn);
				this._Label.Draw(batch, new Vector2(position.X, position.Y - this.FnY()), scl, scl);
				return;
			}

			// Tween To
			if (this._TimeAlive < UiDungeonFloatingText.TweenIn + UiDungeonFloatingText.TweenTo)
			{
				// Squeezes only the horizontal scale back from 1.5 to 1 while the vertical stays
				// at 1.
				Single scl = 1.5f - .5f * Tweens.QuadraticIn(this._TimeAlive - UiDungeonFloatingText.TweenIn, UiDungeonFloatingText.TweenTo);
				this._Label.Draw(batch, new Vector2(position.X, position.Y - this.FnY()), scl, 1f);
				return;
			}

			// Tween Stay
			if (this._TimeAlive < UiDungeonFloatingText.TweenIn + UiDungeonFloatingText.TweenTo + UiDungeonFloatingText.TweenStay)
			{
				Single alpha = Tweens.QuadraticOut(this._TimeAlive - UiDungeonFloatingText.TweenIn - UiDungeonFloatingText.TweenTo, UiDungeonFloatingText.TweenStay);
				this._Label.Draw(batch, new Vector2(position.X, position.Y - this.FnY()), 1f, 1f);
				return;
			}

			// Tween Out
			if (this._TimeAlive < UiDungeonFloatingText.TweenTotal)
			{
				// Both scales shrink from 1 towards 0 over the last eight frames.
				Single alpha = 1 - Tweens.QuadraticOut(this._TimeAlive - UiDungeonFloatingText.TweenIn - UiDungeonFloatingText.TweenTo - UiDungeonFloatingText.TweenStay, UiDungeonFloatingText.TweenOut);
				this._Label.Draw(batch, new Vector2(position.X, position.Y - this.FnY()), alpha, alpha);
				return;
			}

			// Reached once the total has elapsed, so the control removes itself.
			this.Dispose();
		}

		/// <summary>
		/// Upward offset in pixels, easing from 0 to 8 across the whole lifetime and subtracted
		/// from Y in every phase, so the text keeps rising.
		/// </summary>
		private Single FnY() => Tweens.QuadraticOut(this._TimeAlive, UiDungeonFloatingText.TweenTotal) * 8;
	}
}
