using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Data;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI.Controls;

namespace BELRIRA.Core.UI.Controls
{
	internal class WindowExSwatch : WindowEx
	{
		private readonly ContainerScrollable _ContentArea;
		readonly Action<int> _OnClickSwatch;
		int _SelectedSwatchID = NULL_SWATCH;

		const int NULL_SWATCH = -1;

		/// <summary>The ID of the currently selected tile or NULL_TILE.</summary>
		internal int SelectedSwatchID
		{
			get => _SelectedSwatchID;
			set
			{
				Rectangle _;
				// test if it's an okay value, otherwise set to null
				_SelectedSwatchID = _ContentArea.GetContainerItem<AControl>(value, out _) != null ? value : NULL_SWATCH;
			}
		}

		/// <summary>Constructs an extended window with tile swatch capabilities.</summary>
		/// <param name="caption">The title of the window.</param>
		/// <param name="w">The horizontal dimension of the window in UIPixels.</param>
		/// <param name="h">The vertical dimension of the window in UIPixels.</param>
		/// <param name="onClickSwatch">Event raised when a swatch is clicked. Sends the ID of the swatch clicked as the argument.</param>
		/// <param name="onMinimizeRestore">Event fired when the window is either minimized or restored. Sends the window as the argument.</param>
		/// <param name="hueEdge">Border color of the window.</param>
		/// <param name="hueFill">Fill color of the window.</param>
		/// <param name="captionHue">Text color of the window's caption.</param>
		internal WindowExSwatch(string caption, int w, int h, Action<int> onClickSwatch, Action<AControl> onMinimizeRestore = null, Color? hueEdge = null, Color? hueFill = null, Color? captionHue = null) : base(caption, w, h, onMinimizeRestore, hueEdge, hueFill, captionHue)
		{
			_OnClickSwatch = onClickSwatch;
			_ContentArea = ChildAdd(0, _NextChildAt, new ContainerScrollable(Width, h - _NextChildAt - 1, null, null, 0));
			
		}

		/// <summary>
		/// Set the swatches in this window with a group of image textures.
		/// </summary>
		/// <param name="swatchWidth">Horizontal dimension of a single swatch.</param>
		/// <param name="swatchHeight">Vertical dimension of a single swatch.</param>
		/// <param name="swatches">Enumeration of the swatch ID (to be filled into the <see cref="AControl.ID"/> of the icons) and the swatch texture.</param>
		internal WindowExSwatch SetSwatches(int swatchWidth, int swatchHeight, IEnumerable<Tuple<int, IBelriraTexture>> swatches)
		{
			_ContentArea.RemoveAllContainerItems();
			_SelectedSwatchID = NULL_SWATCH;

			_ = _ContentArea.WidthForItems / swatchWidth;// count of swatches along horz
			int x = _ContentArea.MarginPixels,
				y = _ContentArea.MarginPixels;

			foreach (var swatch in swatches)
			{
				_ContentArea.AddContainerItem(x, y, new IconInput(swatchWidth, swatchHeight, swatch.Item2, null, null, Swatch_OnClick) { ID = swatch.Item1 });
				if (_SelectedSwatchID == NULL_SWATCH)
					_SelectedSwatchID = swatch.Item1;
				x += swatchWidth;

				if (x + swatchWidth > _ContentArea.WidthForItems)
				{
					x = _ContentArea.MarginPixels;
					y += swatchHeight;
				}
			}

			return this;
		}

		/// <summary>
		/// Set the swatches in this window with a group of text strings.
		/// </summary>
		/// <param name="swatches">Enumeration of the swatch ID (to be filled into the <see cref="AControl.ID"/> of the labels) and the case-sensitive swatch text value.</param>
		internal WindowExSwatch SetSwatches(IEnumerable<Tuple<int, string>> swatches)
		{
			_ContentArea.RemoveAllContainerItems();
			_SelectedSwatchID = NULL_SWATCH;

			int wItem = _ContentArea.Width - _ContentArea.MarginPixels * 2;
			int hItem = _ContentArea.Height;
			int x = _ContentArea.MarginPixels;
			int y = _ContentArea.MarginPixels;
			foreach (var swatch in swatches)
			{
				var item = _ContentArea.AddContainerItem(x, y, new LabelClickable(wItem, hItem, Html.Build(Html.SpanDefault000, swatch.Item2), false, Swatch_OnClick) { ID = swatch.Item1 });
				if (_SelectedSwatchID == NULL_SWATCH)
					_SelectedSwatchID = swatch.Item1;
				y += item.Height;
			}

			return this;
		}

		private void Swatch_OnClick(AControl c)
		{
			_OnClickSwatch(c.ID);
			_SelectedSwatchID = c.ID;
		}

		protected override void OnMinimizeRestore(bool isMinimized)
		{
			_ContentArea.IsVisible = !isMinimized;
		}

		internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			base.Draw(batch, position, totalSeconds);

			if (!IsMinimized && _ContentArea.GetContainerItem<AControl>(_SelectedSwatchID, out var a) != null)
				DrawRectBorder(batch, a, Color.White, 1);
		}
	}
}
