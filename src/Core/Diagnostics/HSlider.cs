/*
 * A horizontal slider for a whole number between a minimum and a maximum. Pressing the left
 * button on it, and dragging with the button held, moves the knob to the pointer; each change of
 * the value calls ValueChangedEvent with the slider and the new value. The track is a line across
 * the middle, the knob a small block at the value's place.
 */
using System;
using Microsoft.Xna.Framework;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI;

namespace BELRIRA.Core.Diagnostics
{
	internal class HSlider : AControl
	{
		private const int KnobWidth = 5;

		private readonly int _MinValue;
		private readonly int _MaxValue;
		private int _Value;

		internal event Action<AControl, int> ValueChangedEvent;

		internal override bool HandlesMouseInput => true;

		internal HSlider(int width, int height, int minValue, int maxValue, int value)
		{
			Size = new Point(width, height);
			_MinValue = minValue;
			_MaxValue = Math.Max(minValue, maxValue);
			_Value = Math.Clamp(value, _MinValue, _MaxValue);
		}

		internal int Value
		{
			get => _Value;
			set
			{
				value = Math.Clamp(value, _MinValue, _MaxValue);
				if (value == _Value) return;
				_Value = value;
				ValueChangedEvent?.Invoke(this, _Value);
			}
		}

		private int TrackWidth => Math.Max(1, Width - KnobWidth);

		private void SetValueFromX(int x)
		{
			float fraction = MathHelper.Clamp((x - KnobWidth / 2f) / TrackWidth, 0f, 1f);
			Value = _MinValue + (int)Math.Round(fraction * (_MaxValue - _MinValue));
		}

		protected override void MouseDown(int x, int y, MouseButton button)
		{
			if (button == MouseButton.Left)
				SetValueFromX(x);
		}

		protected override void MouseOver(int x, int y)
		{
			if (IsMouseDown(MouseButton.Left, false))
				SetValueFromX(x);
		}

		internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			if (!IsInitialized) return;

			DrawLineHoriz(batch, new Point(KnobWidth / 2, Height / 2), TrackWidth, HueDefaultForeground);
			int range = _MaxValue - _MinValue;
			int knobX = range == 0 ? 0 : (int)((float)(_Value - _MinValue) / range * TrackWidth);
			DrawRectFilled(batch, new Rectangle(knobX, 0, KnobWidth, Height), HueDefaultForeground);
			DrawRect(batch, new Rectangle(knobX, 0, KnobWidth, Height), HueDefaultEdge);

			base.Draw(batch, position, totalSeconds);
		}
	}
}
