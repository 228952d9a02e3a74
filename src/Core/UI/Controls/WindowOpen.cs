/*
 * Lists entries in a ListText. A left click on an entry reduces its text to what follows the last
 * '>', closes the window and passes that name to the open callback.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI.Controls;

namespace BELRIRA.Core.UI.Controls
{
	/// <summary>Window that lists files and opens the one the user picks.</summary>
	internal class WindowOpen : Window
	{
		readonly Action<string> _OnOpen;
		readonly ListText _List;

		internal WindowOpen(int w, int h, string caption, Action<string> onOpen, Action onCloseByTitleBarButton = null, Color? hueEdge = null, Color? hueFill = null, Color? captionHue = null)
			: base(w, h, caption, onCloseByTitleBarButton, hueEdge, hueFill, captionHue)
		{
			_OnOpen = onOpen;
			ChildAdd(_List = new ListText(ContentArea.Width, ContentArea.Height, false, Color.Black)
			{
				OnClickEntry = ListPaths_OnClick,
				OptionHighlightEntriesOnMouseOver = true
			});
			_List.MaxItemCount = 200;
		}

		internal override void Initialize()
		{
			base.Initialize();
			// The list scrolls back to the top each time the window is initialized.
			_List.Scroll.ScrollValue = 0;
		}

		private void ListPaths_OnClick(int itemKey, MouseButton button)
		{
			// The loop repeatedly cuts at the first '>' until none is left. For example,
			// "maps>town>a.map" becomes "a.map", and text without '>' is kept whole.
			if (button == MouseButton.Left && _List.TryGetEntry(itemKey, out string path))
			{
				// the path only needs to be the filename and extension, strip any prefacing directories
				for (; path.IndexOf('>') != -1; path = path.Substring(path.IndexOf('>') + 1))
				{
				}
				// The window is disposed before the callback runs. Right-clicks and unknown keys
				// do nothing.
				Dispose();
				_OnOpen?.Invoke(path);
			}
		}

		internal void AddItem(string item)
		{
			_List.AddEntry(Html.Build(Html.SpanDefault000, item));
		}

		internal void AddItems(IEnumerable<string> items)
		{
			foreach (var i in items)
				AddItem(i);
		}
	}
}
