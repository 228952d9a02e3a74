/*
 * A two-state control. A left click flips Value before the click's subscribers run, so a click
 * handler reads the new value; every change of Value, by click or by code, calls the handlers
 * given to SubscribeToOnValueChanged with the checkbox. It draws a box, filled inside while
 * checked.
 */
using System;
using Microsoft.Xna.Framework;
using BELRIRA.Core.Input;

namespace BELRIRA.Core.UI.Controls
{
	internal class Checkbox : AControl
	{
		private bool _Value;
		private Action<Checkbox> _OnValueChanged;

		internal override bool HandlesMouseInput => true;

		internal Checkbox(int width, int height, bool value = false)
		{
			Size = new Point(width, height);
			_Value = value;
		}

		internal bool Value
		{
			get => _Value;
			set
			{
				if (_Value == value) return;
				_Value = value;
				_OnValueChanged?.Invoke(this);
			}
		}

		internal Checkbox SubscribeToOnValueChanged(Action<Checkbox> onValueChanged)
		{
			if (onValueChanged != null)
				_OnValueChanged += onValueChanged;
			return this;
		}

		protected override void MouseClick(int x, int y, MouseButton button)
		{
			if (button == MouseButton.Left)
				Value = !Value;
		}

		internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			if (!IsInitialized) return;

			DrawBox(batch, position);
			base.Draw(batch, position, totalSeconds);
		}

		/// <summary>
		/// Draws the box for the current value; kinds of checkbox have their own looks.
		/// </summary>
		protected virtual void DrawBox(IUIDisplayBatch batch, Point position)
		{
			DrawRectFilled(batch, new Rectangle(0, 0, Width, Height), HueDefaultForeground);
			DrawRect(batch, new Rectangle(0, 0, Width, Height), HueDefaultEdge);
			if (Value)
				DrawRectFilled(batch, new Rectangle(3, 3, Width - 6, Height - 6), HueDefaultSelected);
		}
	}
}
