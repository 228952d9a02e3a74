/*
 * A scrolling list of text entries (Html.Build markup) on a backdrop, with a scroll bar on the
 * right that can lock the view (allowLock). Entries live in a RenderedTextList and are found by
 * key: AddEntry returns the key, and an entry added with the key of an existing one replaces it.
 * The list takes the mouse: the entry under the pointer is OverEntryKey (OnOverEntry is called
 * when it changes, and it is highlighted with OptionHighlightEntriesOnMouseOver), and a click on
 * an entry calls OnClickEntry with its key and the button. Entry areas are taken from the last
 * draw, which is where the user saw them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI.Text;

namespace BELRIRA.Core.UI.Controls
{
	internal class ListText : AControl
	{
		private const int NoEntry = int.MinValue;

		protected readonly RenderedTextList _InternalList;
		private readonly Color? _EdgeHue;
		private readonly Dictionary<int, Rectangle> _EntryAreas = new Dictionary<int, Rectangle>();
		private bool _IndentText;

		internal ScrollBar Scroll { get; }
		internal Color BackdropHue { get; set; } = Colors.WhiteOff;
		internal bool OptionHighlightEntriesOnMouseOver { get; set; }
		internal Action<int, MouseButton> OnClickEntry;
		internal int OverEntryKey { get; private set; } = NoEntry;

		internal override bool WillExpandToFitContents => false;
		internal override bool HandlesMouseInput => true;

		internal ListText(int width, int height, bool allowLock = true, Color? edgeHue = null)
		{
			Size = new Point(width, height);
			_EdgeHue = edgeHue;

			_InternalList = ChildAdd(2, 1, new RenderedTextList(width, height - 1));
			_InternalList.OnBeforeDrawItem += InternalList_OnBeforeDrawItem;
			Scroll = ChildAdd(new ScrollBar(_InternalList, "Common\\Textures\\ui.png", "scrollbar" + (Settings.IsHiResMode ? "-hi" : string.Empty), allowLock, 1, 1, 1));
			_InternalList.Width = width - Scroll.Width - 4;
		}

		internal int MaxItemCount
		{
			get => _InternalList.MaxItemCount;
			set => _InternalList.MaxItemCount = value;
		}

		/// <summary>
		/// Moves the text a few pixels in from the left edge, for entries added afterwards.
		/// </summary>
		internal bool IndentText
		{
			get => _IndentText;
			set
			{
				_IndentText = value;
				_InternalList.Position = new Point(value ? 6 : 2, _InternalList.Y);
				_InternalList.Width = Width - Scroll.Width - _InternalList.X - 2;
			}
		}

		/// <summary>
		/// style, when given, is a span style ("font: default; color: #111") the text is written in.
		/// </summary>
		internal int AddEntry(string text, int? key = null, string style = null)
		{
			string entry = style == null ? text : "<span style='" + style + "'>" + text;
			return _InternalList.AddEntry(entry, out _, key);
		}

		internal int AddEntryHued(string text, Color hue, int? key = null)
		{
			return AddEntry(Html.Build(Html.Span(hue), text), key);
		}

		internal void Remove(int key)
		{
			_InternalList.RemoveEntry(key);
		}

		internal virtual void ClearAll()
		{
			_InternalList.ClearEntries();
			OverEntryKey = NoEntry;
		}

		/// <summary>
		/// The entries' text without markup, in list order.
		/// </summary>
		internal IEnumerable<string> GetAllEntries() => _InternalList.GetAllEntries();

		internal int[] GetAllKeys() => _InternalList.GetAllKeys();

		/// <summary>
		/// The entry's text as it was added, markup included.
		/// </summary>
		internal bool TryGetEntry(int key, out string text)
		{
			text = _InternalList.GetEntry(key)?.Text;
			return text != null;
		}

		internal string[] SaveMessages() => _InternalList.SaveItems();

		internal void LoadMessages(string[] messages)
		{
			ClearAll();
			foreach (string message in messages ?? Array.Empty<string>())
				_InternalList.AddEntry(message, out _);
		}

		protected virtual void OnOverEntry(int entryKey, Rectangle area)
		{
			OverEntryKey = entryKey;
		}

		private bool TryGetEntryAt(int x, int y, out int key, out Rectangle area)
		{
			var screen = new Point(ScreenX + x, ScreenY + y);
			foreach (KeyValuePair<int, Rectangle> entry in _EntryAreas)
			{
				if (entry.Value.Contains(screen))
				{
					key = entry.Key;
					area = entry.Value;
					return true;
				}
			}

			key = NoEntry;
			area = Rectangle.Empty;
			return false;
		}

		protected override void MouseOver(int x, int y)
		{
			if (TryGetEntryAt(x, y, out int key, out Rectangle area))
				OnOverEntry(key, area);
			else
				OnOverEntry(NoEntry, Rectangle.Empty);
		}

		protected override void MouseOut(int x, int y)
		{
			OnOverEntry(NoEntry, Rectangle.Empty);
		}

		protected override void MouseClick(int x, int y, MouseButton button)
		{
			if (TryGetEntryAt(x, y, out int key, out _))
				OnClickEntry?.Invoke(key, button);
		}

		private void InternalList_OnBeforeDrawItem(RenderedTextKeyed item, IUIDisplayBatch batch, ref Rectangle area, int yScroll)
		{
			if (item == null) return;

			_EntryAreas[item.Key] = area;
			if (OptionHighlightEntriesOnMouseOver && item.Key == OverEntryKey && IsMouseOver)
				DrawRectFilled(batch, area, HueDefaultSelected, false);
		}

		internal override void Draw(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			if (!IsInitialized) return;

			var area = new Rectangle(0, 0, Width, Height);
			DrawRectFilled(batch, area, BackdropHue);
			if (_EdgeHue.HasValue)
				DrawRect(batch, area, _EdgeHue.Value);

			_EntryAreas.Clear();
			base.Draw(batch, position, totalSeconds);
		}
	}
}
