/*
 * A framed area that holds controls taller than itself and scrolls them with a scroll bar on its
 * right edge (or the mouse wheel). Items are added at a position inside the scrolled content, or
 * stacked below the last item; each keeps its content position, and a change of ScrollValue moves
 * every item up by that much, so clicks reach an item where it is drawn. Items are drawn clipped
 * to the container. MarginPixels is the gap between the frame and the items; WidthForItems is the
 * width left for them beside the scroll bar.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BELRIRA.Core.UI.Interfaces;

namespace BELRIRA.Core.UI.Controls
{
	internal class ContainerScrollable : Frame, IScrollable
	{
		private readonly List<AControl> _Items = new List<AControl>();
		private readonly List<Point> _ItemPositions = new List<Point>();
		private readonly ScrollBar _Scroll;
		private int _ScrollValue;

		internal int MarginPixels { get; }

		internal int WidthForItems => Width - _Scroll.Width - MarginPixels * 2;

		internal override bool WillExpandToFitContents => false;
		internal override bool HandlesMouseInput => true;

		internal ContainerScrollable(int width, int height, Color? hueEdge = null, Color? hueFill = null, int marginPixels = 2)
			: base(width, height, hueEdge, hueFill)
		{
			MarginPixels = marginPixels;
			_Scroll = ChildAdd(new ScrollBar(this, "Common\\Textures\\ui.png", "scrollbar" + (Settings.IsHiResMode ? "-hi" : string.Empty), false, 1, 1, 1));
		}

		public int ScrollValue
		{
			get => _ScrollValue;
			set
			{
				_ScrollValue = MathHelper.Clamp(value, 0, ScrollMax);
				for (int i = 0; i < _Items.Count; i++)
					_Items[i].Position = new Point(_ItemPositions[i].X, _ItemPositions[i].Y - _ScrollValue);
			}
		}

		public int ScrollMax => Math.Max(0, ContentBottom + MarginPixels - VisibleHeight);

		public int VisibleHeight => Height;

		public bool ScrollIsAtMax => ScrollValue >= ScrollMax;

		/// <summary>
		/// Places the item at (x, y) of the scrolled content and returns it.
		/// </summary>
		internal T AddContainerItem<T>(int x, int y, T item) where T : AControl
		{
			_Items.Add(item);
			_ItemPositions.Add(new Point(x, y));
			return ChildAdd(x, y - _ScrollValue, item);
		}

		/// <summary>
		/// Stacks the item below the last one, at the left margin.
		/// </summary>
		internal T AddContainerItem<T>(T item) where T : AControl
		{
			return AddContainerItem(MarginPixels, Math.Max(MarginPixels, ContentBottom), item);
		}

		/// <summary>
		/// The lowest item bottom in the scrolled content, 0 without items.
		/// </summary>
		private int ContentBottom
		{
			get
			{
				int bottom = 0;
				for (int i = 0; i < _Items.Count; i++)
					bottom = Math.Max(bottom, _ItemPositions[i].Y + _Items[i].Height);
				return bottom;
			}
		}

		/// <summary>
		/// The live item of type T with the given ID, or null; area is where it is drawn now, in
		/// the coordinates of this container's parent.
		/// </summary>
		internal T GetContainerItem<T>(int id, out Rectangle area) where T : AControl
		{
			foreach (AControl item in _Items)
			{
				if (!item.IsDisposed && item.ID == id && item is T match)
				{
					area = new Rectangle(X + item.X, Y + item.Y, item.Width, item.Height);
					return match;
				}
			}

			area = Rectangle.Empty;
			return null;
		}

		internal void RemoveAllContainerItems()
		{
			foreach (AControl item in _Items)
				item.Dispose();
			_Items.Clear();
			_ItemPositions.Clear();
			_ScrollValue = 0;
		}

		internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			batch.SetScissorRect(new Rectangle(position.X, position.Y, Width, Height));
			base.Draw(batch, position, totalSeconds);
			batch.SetScissorRect(null);
		}
	}
}
