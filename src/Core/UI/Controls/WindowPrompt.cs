/*
 * Modal one-line text prompt. Show builds it, adds it to the UserInterface service and then
 * centers it. Pressing Enter hands the window and its text to the callback, and nothing here
 * closes the window.
 */
using System;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Data;
using BELRIRA.Core.UI.Controls;

namespace BELRIRA.Core.UI.Controls
{
	class WindowPrompt : Window
	{
		readonly Action<WindowPrompt, string> _OnEnter;

		internal static void Show(int w, int h, string caption, string value, bool isNumericOnly, int maxCharCount, Action<WindowPrompt, string> onEnter, Action onCloseByTitleBarButton = null, Color? hueEdge = null, Color? hueFill = null, Color? captionHue = null)
		{
			var win = new WindowPrompt(w, h, caption, value, isNumericOnly, maxCharCount, onEnter, onCloseByTitleBarButton, hueEdge, hueFill, captionHue);
			CoreBusServices.Get<UserInterface>().ChildAdd(win);
			win.CenterThisControlOnScreen();
		}

		/// <summary>
		/// The window starts 16 pixels tall; the constructor then resizes it around the text entry.
		/// </summary>
		internal WindowPrompt(int w, int h, string caption, string value, bool isNumericOnly, int maxCharCount, Action<WindowPrompt, string> onEnter, Action onCloseByTitleBarButton = null, Color? hueEdge = null, Color? hueFill = null, Color? captionHue = null)
			: base(w, 16, caption, onCloseByTitleBarButton, hueEdge, hueFill, captionHue)
		{
			IsModal = true;
			_OnEnter = onEnter;
			// The text entry fills the content width at 0,0 and can be limited to digits and to
			// maxCharCount characters.
			ChildAdd(0, 0, _TextEntry = new TextEntryMoveableCarat(ContentArea.Width, 16, Color.Black, 0, maxCharCount, value)
			{ IsNumericOnly = isNumericOnly, OnEnter = TxtPrompt_OnEnter, OnEdit = TxtPrompt_OnEdit, HueEdge = Colors.EdgeBlack });

			// ChildLast is the text entry just added, so the window ends 6 pixels below its
			// bottom.
			Height = ChildLast.Bottom + 6;
			AddTitleBarClose(onCloseByTitleBarButton);
		}

		/// <summary>
		/// Empty hook called on every edit, which subclasses can override.
		/// </summary>
		protected virtual void TxtPrompt_OnEdit(TextEntry c)
		{
		}

		private void TxtPrompt_OnEnter(string value)
		{
			_OnEnter?.Invoke(this, value);
		}

		readonly TextEntryMoveableCarat _TextEntry;
	}
}
