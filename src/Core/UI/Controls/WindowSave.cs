/*
 * Save dialog that shows existing entries above a filename box and a Save button. Clicking an
 * entry copies its name into the box. Enter or Save lowercases the name, adds ".map" if missing
 * and asks before overwriting a listed file. Saving closes the window and passes the name to the
 * save callback.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI.Controls;

namespace BELRIRA.Core.UI.Controls
{
	/// <summary>Window that allows saving self-made content to files for later retrieval.</summary>
	internal class WindowSave : Window
	{
		readonly Action<string> _OnSave;
		readonly ListText _List;
		readonly TextEntry _Filename;

		internal WindowSave(int w, int h, string caption, Action<string> onSave, Action onCloseByTitleBarButton = null, Color? hueEdge = null, Color? hueFill = null, Color? captionHue = null)
			: base(w, h, caption, onCloseByTitleBarButton, hueEdge, hueFill, captionHue)
		{
			_OnSave = onSave;
			// The list leaves the bottom 20 pixels for the 14-pixel row holding the filename box
			// and the button.
			ChildAdd(_List = new ListText(ContentArea.Width, ContentArea.Height - 20, false, Color.Black)
			{
				OnClickEntry = ListPaths_OnClick,
				OptionHighlightEntriesOnMouseOver = true
			});
			_List.MaxItemCount = 200;
			// The box is 60 pixels narrower than the content and the 56-pixel button sits at the
			// right, which leaves a 4-pixel gap.
			ChildAdd(0, ContentArea.Height - 14, _Filename = new TextEntryMoveableCarat(ContentArea.Width - 60, 14, Color.Black, 0, 80)
			{ HueFill = Colors.WhiteOff, HueEdge = Colors.EdgeBlack, OnEnter = FilenameOnEnter });
			ChildAdd(ContentArea.Width - 56, ContentArea.Height - 14, new Button(56, 14, "Save")).SubscribeToMouseClickLMB(BtnSaveOnClick);
		}

		internal override void Initialize()
		{
			base.Initialize();
			_List.Scroll.ScrollValue = 0;
		}

		private void ListPaths_OnClick(int itemKey, MouseButton button)
		{
			if (button == MouseButton.Left && _List.TryGetEntry(itemKey, out string path))
			{
				// the path only needs to be the filename and extension, strip any prefacing directories
				_Filename.Text = StripDirectories(path);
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

		/// <summary>
		/// Enter takes the same path as the button, with a null control.
		/// </summary>
		private void FilenameOnEnter(string value)
		{
			BtnSaveOnClick(null);
		}

		private void BtnSaveOnClick(AControl control)
		{
			// For example, "Town" becomes "town.map" and "town.MAP" stays "town.map". Empty or
			// whitespace text does nothing.
			var filename = _Filename.Text.ToLowerInvariant();

			if (string.IsNullOrWhiteSpace(filename))
				return;

			if (!filename.ToLowerInvariant().EndsWith(".map"))
				filename += ".map";

			// Compares case-insensitively against each entry's name after the last '>'. The first
			// match shows the question and returns. "Yes" saves; "No" only disposes the control
			// passed to its handler, so the dialog stays open.
			foreach (var path in _List.GetAllEntries())
				if (StripDirectories(path).ToLowerInvariant() == filename)
				{
					Msgbox.Show("Overwrite " + filename + "?", new[]
					{
						new MsgboxBtnDef("Yes", c =>
						{
							Save(filename);
						}),
						new MsgboxBtnDef("No", c =>
						{
							c.Dispose();
						})
					});
					return;
				}
			Save(filename);
		}

		/// <summary>
		/// Keeps the text after the last '&gt;'. With no '&gt;', LastIndexOf gives -1, so the
		/// substring starts at 0 and the whole string is kept.
		/// </summary>
		private static string StripDirectories(string path)
		{
			return path.Substring(path.LastIndexOf('>') + 1);
		}

		/// <summary>
		/// Disposes the window, then passes the final name to the save callback.
		/// </summary>
		private void Save(string filename)
		{
			Dispose();
			_OnSave?.Invoke(filename);
		}
	}
}
