/*
 * Extends the text entry with mouse control: a left press places the carat and anchors a
 * selection, moving the mouse while the press is held extends it, and release keeps the selection
 * only if the carat moved. Arrow-key repositioning and selection are switched on, and an optional
 * clickable icon can sit at the left with its width reserved in front of the text.
 */
using Microsoft.Xna.Framework;

using BELRIRA.Assets;
using BELRIRA.Core.Communication.Packets;
using BELRIRA.Core.Input;

namespace BELRIRA.Core.UI.Controls
{
	internal class TextEntryMoveableCarat : TextEntry
	{
		private bool _AllowDrag;
		private IconInput _ClickableIcon;

		internal TextEntryMoveableCarat(int width, int height, Color textHue, int entryID, int maxCharCount, string text = null, bool isMultiLine = false)
			: base(width, height, textHue, entryID, maxCharCount, text, isMultiLine)
		{
			this.AllowRepositionOfCaratWithArrowKeys = true;
			this.AllowSelection = true;
		}

		internal override void DrawBefore(IUIDisplayBatch batch, Point position, double totalSeconds)
		{
			base.DrawBefore(batch, position, totalSeconds);

		}

		/// <summary>
		/// Icon width plus a 2 px gap; added to LeadingWidth so text, carat and mouse hits start
		/// after the icon.
		/// </summary>
		protected override int PrefixWidth => (this._ClickableIcon != null) ? this._ClickableIcon.Width + 2 : 0;

		protected override void MouseDown(int x, int y, MouseButton button)
		{
			base.MouseDown(x, y, button);

			if (button == MouseButton.Left)
			{
				this._CaratIndex = this.GetMouseCaratPosition(x, y);

				if (this.AllowSelection)
				{
					this._SelectionIndex = this._CaratIndex;
					this._SavedXForUpDnArrowCaratMovement = -1;
					this._AllowDrag = true;
				}

				this._IsDragInProgress = false;
				this._HasSelection = false;
			}
		}


		protected override void MouseOver(int x, int y)
		{
			base.MouseOver(x, y);

			// Only a position different from the anchor counts as a drag; moving back onto the
			// anchor collapses the selection.
			if (this._AllowDrag)
			{
				this.SwitchCaratBlink(true);
				int newCaratPosition = this.GetMouseCaratPosition(x, y);

				if (newCaratPosition != this._SelectionIndex)
				{
					this._IsDragInProgress = true;
					this._CaratIndex = newCaratPosition;
					this._SavedXForUpDnArrowCaratMovement = -1;
				}
				else
				{
					this._HasSelection = false;
					this._IsDragInProgress = false;
					this._CaratIndex = this._SelectionIndex;
					this._SavedXForUpDnArrowCaratMovement = -1;
				}
			}
			else
			{
				this._IsDragInProgress = false;
			}
		}

		protected override void MouseUp(int x, int y, MouseButton button)
		{
			base.MouseUp(x, y, button);

			if (button == MouseButton.Left)
			{
				// After a real drag the selection persists for drawing and is removed by the next
				// edit.
				if (this._IsDragInProgress)
				{
					this._HasSelection = true;
					this._CaratIndex = this.GetMouseCaratPosition(x, y);
					this._SavedXForUpDnArrowCaratMovement = -1;
				}
				else
				{
					this._HasSelection = false;
				}

				this._AllowDrag = false;
				this._IsDragInProgress = false;
			}
		}

		internal void SetIcon(string texturePath, string textureUvName, string textureUvNameMouseDown = null, AControl.ControlEventHandler onClick = null)
		{
			IBelriraTexture tex = BelriraTexture.FromFile(texturePath);

			this._ClickableIcon = new IconInput(tex.GetNamedLocalTexture(textureUvName), onClick);

			if (textureUvNameMouseDown != null)
			{
				this._ClickableIcon.SetTextures(null, tex.GetNamedLocalTexture(textureUvNameMouseDown), null);
			}

			// The icon is centered vertically, 2 px from the left edge.
			this.ChildAdd(2, (this.Height - this._ClickableIcon.Height) / 2, this._ClickableIcon);
		}
	}
}
