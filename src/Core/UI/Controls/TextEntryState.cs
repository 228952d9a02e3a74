/*
 * Holds an immutable snapshot of a text entry's text, carat, selection and scroll offsets,
 * produced by TextEntry.GetState and applied with SetState.
 */
using Microsoft.Xna.Framework;

namespace BELRIRA.Core.UI.Controls
{
	internal class TextEntryState
	{
		internal readonly string Text;
		internal readonly int CaratIndex;
		internal readonly int SelectionIndex;
		internal readonly bool HasSelection;
		internal readonly int InternalScrollX;
		internal readonly int InternalScrollY;

		public TextEntryState(string text, int caratIndex, int selectionIndex, bool hasSelection, int internalScrollX, int internalScrollY)
		{
			this.Text = text;
			CaratIndex = caratIndex;
			SelectionIndex = selectionIndex;
			HasSelection = hasSelection;
			InternalScrollX = internalScrollX;
			InternalScrollY = internalScrollY;
		}
	}
}
