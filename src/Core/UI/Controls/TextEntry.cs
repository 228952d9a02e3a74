/*
 * Implements an editable text field, single- or multi-line, whose text, carat index, selection
 * anchor and scroll offsets are shared state across its methods. Update re-renders the text each
 * frame, masked with '*' for password fields and escaped, then tracks keyboard focus and blinks
 * the carat. Draw scrolls to keep the carat in view, then paints the frame, text, carat and
 * selection. KeyboardEventPress edits the text and moves the carat, and GetMouseCaratPosition maps
 * a point back to a character index for arrow keys and mouse code. GetState and SetState copy this
 * editing state out and back in.
 */
using System;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using BELRIRA.Core.UI.Text;
using BELRIRA.Assets;
using BELRIRA.Core.Audio;
using BELRIRA.Core.Clipboard;
using BELRIRA.Core.Communication.Packets;
using BELRIRA.Core.Input;
using BELRIRA.Core.IO;
using BELRIRA.Core.UI.Interfaces;
using BELRIRA.Core.Utilities;

namespace BELRIRA.Core.UI.Controls
{	
	internal class TextEntry : AControl, IScrollable
	{
		#region Class Variables
		/// <summary>
		/// -1 means no carat placed; otherwise it is compared against both _Text.Length and
		/// _RenderedText.Length, so the two are treated as sharing character positions.
		/// </summary>
		protected int _CaratIndex;
		/// <summary>
		/// The fixed end of a selection; the selected span lies between it and _CaratIndex in
		/// either order and only counts while _HasSelection is true.
		/// </summary>
		protected int _SelectionIndex;
		protected bool _HasSelection;
		protected bool _IsDragInProgress;

		/// <summary>
		/// Horizontal scroll in pixels for single-line fields; it covers the leading text first,
		/// then the text itself, and DoScrollHorizontal recomputes it on each editable draw.
		/// </summary>
		private int _InternalScrollX;
		private int _InternalScrollY;

		private bool _IsFocused;
		private bool _IsCaratBlinkOn;
		/// <summary>
		/// Set by keyboard edits and cleared by the ScrollValue setter, so DoScrollVertical follows
		/// the carat after typing but leaves a position set through ScrollValue alone.
		/// </summary>
		private bool _LastMoveWasWithKeyboard;
		private double _NextCaratBlink;

		private RenderedText _RenderedCarat;
		private RenderedText _RenderedTextDescriptive;
		private RenderedText _RenderedText;
		private RenderedText _RenderedLeadingText;
		private string _Text;
		
		internal Color Hue = Color.White;
		internal Color SelectionHue = new Color(32, 32, 196, 128);
		
		internal bool AllowNewLineCharsIfMultiLine = true;
		internal string CaratText = "|";

		/// <summary>
		/// -1 means unset; Up/Down store the carat's x here on the first press so repeated presses
		/// keep the same column across shorter lines, and horizontal moves or clicks reset it.
		/// </summary>
		protected int _SavedXForUpDnArrowCaratMovement = -1;

		#endregion

		#region Properties / Indexers

		public bool ScrollIsAtMax => this.ScrollValue >= this.ScrollMax;

		/// <summary>
		/// Text height minus the visible height, plus one extra line when the text ends in '\n' so
		/// that the empty last line can be scrolled to. E.g. 3 lines of 12 px in a 30 px view gives
		/// 36 - 30 = 6, or 18 with a trailing newline; the result is negative when the text fits.
		/// </summary>
		public int ScrollMax => (this._RenderedText?.Height ?? 0) + 
			((this.Text.Length > 0 && Text[Text.Length - 1] == '\n' && this._RenderedText.Length > 0)
				? (int)this._RenderedText.Chars[this._RenderedText.Chars.Length - 1].CharHeight : 0) - this.VisibleHeight;

		public int ScrollValue
		{
			get => this._InternalScrollY;
			// Clamps to ScrollMax first and to 0 second, so a negative ScrollMax yields 0.
			set
			{
				if (value > this.ScrollMax)
				{
					value = this.ScrollMax;
				}
				if (value < 0)
				{
					value = 0;
				}

				this._LastMoveWasWithKeyboard = false;
				this._InternalScrollY = value;
			}
		}

		public int VisibleHeight { get { return this.Height - (this.DrawFrame ? 3 : 0); } }

		protected int TextOffsetX => this.DrawFrame ? 2 : 0;

		protected int TextOffsetY
		{
			get
			{
				// Single-line fields center the text vertically, falling back to the carat's
				// height when there is no text so an empty field lines up the same. E.g. with a
				// frame, Height 20 and text height 12: 2 + (20 - 12) / 2 - 1 = 5.
				int offsetY = this.DrawFrame ? 2 : 0;

				if (this.IsMultipleLine == false)
				{
					int textHeight = this._RenderedText?.Height ?? 0;

					if (textHeight == 0)
					{
						textHeight = this._RenderedCarat?.Height ?? 0;
					}

					offsetY += (this.Height - textHeight) / 2 - 1;
				}

				return offsetY;
			}
		}

		/// <summary>
		/// Pixels in front of the editable text; carat positions and mouse hits are shifted by this
		/// amount.
		/// </summary>
		protected int LeadingWidth => (this._RenderedLeadingText?.Width ?? 0) + this.PrefixWidth;

		protected virtual int PrefixWidth => 0;

		/// <summary>
		/// Either frame color counts, and that also switches on the 2 px inset and the 3 px margin
		/// used in the size checks.
		/// </summary>
		protected bool DrawFrame => this.HueFill.HasValue || this.HueEdge.HasValue;
		
		internal string TextDescriptive { get { return this._RenderedTextDescriptive?.Text ?? string.Empty; } set { _RenderedTextDescriptive = new RenderedText(value, 200); } }
		internal string LeadingText { get { return this._RenderedLeadingText?.Text ?? string.Empty; } set { this._RenderedLeadingText = new RenderedText(this.LeadingHtmlTag + value, 200); } }
		/// <summary>
		/// A field that is not editable takes neither mouse input nor keyboard focus, whatever the
		/// base class allows.
		/// </summary>
		internal override bool HandlesMouseInput { get { return base.HandlesMouseInput && this.IsEditable; } }
		internal override bool HandlesKeyboardFocus { get { return base.HandlesKeyboardFocus && this.IsEditable; } }
		
		// All text entries have an associated ID number, incase multiple entry fields
		// are handled by one object.
		internal int EntryID;
		
		// Maximum number of chars the field will accept...
		internal int MaxCharCount;
		
		// If true, text will be replaced with '*' chars (for password input).
		internal bool IsPasswordField;

		// If true, text will only accept numbers
		internal bool IsNumericOnly;

		// If true, allow the use of ctrl+v
		internal bool AllowClipboardPaste;

		internal string Text
		{
			get
			{
				return this._Text;
			}

			set
			{
				// Null becomes empty, and the carat and selection are pulled back inside the new
				// length; a carat of -1 is left as it is.
				this._Text = value ?? string.Empty;

				if (this._CaratIndex > this._Text.Length)
				{
					this._CaratIndex = this._Text.Length;
				}

				if (this._SelectionIndex >= this._Text.Length)
				{
					this._SelectionIndex = this._Text.Length;
				}
			}
		}

		internal string LeadingHtmlTag = string.Empty;
		
		// can be optinally "null"  If  null, doesn't draw (but still rollovers)
		internal Color? HueEdge;
		internal Color? HueFill;
		// has to be less than X / 3...
		internal int BevelAmount;

		internal Action<TextEntry> OnEdit;
		internal Action<string> OnEnter;
		
		internal readonly bool IsMultipleLine;

		// Can the user use the left/right arrows to reposition the carat?
		// Defaults to false..   basically, you can only insert or append to the end of the text..
		internal bool AllowRepositionOfCaratWithArrowKeys;

		internal bool AllowSelection;
		internal bool HideText;
		#endregion
		
		/// <summary>
		/// Multi-line fields add a scroll bar at the right edge and wrap at Width - 12, while
		/// single-line fields get a 4095 px render width and rely on horizontal scrolling for long
		/// text.
		/// </summary>
		internal TextEntry(int width, int height, Color textHue, int entryID, int maxCharCount, string text = null, bool isMultiLine = false)
		{
			this.Size = new Point(width, height);
			this.Hue = textHue;
			this.EntryID = entryID;
			this._Text = text ?? string.Empty;
			this.IsMultipleLine = isMultiLine;

			if (this.IsMultipleLine)
			{
				this.ChildAdd(this.Width - 7, 0, new ScrollBar(this, "Common\\Textures\\ui.png", "scrollbar" + (Settings.IsHiResMode ? "-hi" : string.Empty), false, 1, 1, 1));
			}

			this.MaxCharCount = maxCharCount;
			// -1 marks the carat as unplaced until the field first gains focus.
			this._CaratIndex = -1;
			
			this._IsCaratBlinkOn = false;
			this._RenderedText = new RenderedText(string.Empty, this.IsMultipleLine ? this.Width - 12 : 4095);
			this._RenderedCarat = new RenderedText(string.Empty, 16);

			this.HandlesMouseInput = true;
			this.HandlesKeyboardFocus = true;
			this.IsEditable = true;
		}

		internal override void Initialize()
		{
			base.Initialize();

			// Claims keyboard focus only when no control holds it yet, so an earlier focused
			// control keeps it.
			if (this.HandlesKeyboardFocus && this.UserInterface.KeyboardFocusControl == null)
			{
				this.UserInterface.KeyboardFocusControl = this;
			}
		}

		internal TextEntryState GetState()
		{
			return new TextEntryState(this._Text, this._CaratIndex, this._SelectionIndex, this._HasSelection, this._InternalScrollX, this._InternalScrollY);
		}

		/// <summary>
		/// Assigns the fields directly, bypassing the Text setter's clamping, so the indices must
		/// fit the given text; the rendered text catches up on the next Update.
		/// </summary>
		internal void SetState(TextEntryState state)
		{
			this._Text = state.Text;
			this._CaratIndex = state.CaratIndex;
			this._SelectionIndex = state.SelectionIndex;
			this._HasSelection = state.HasSelection;
			this._InternalScrollX = state.InternalScrollX;
			this._InternalScrollY = state.InternalScrollY;
		}

		internal override void Update(double totalSeconds, double frameSeconds)
		{
			// Password fields render one '*' per character; the text is passed through EscapeHtml
			// before LeadingHtmlTag is prepended.
			string str = this.Text == null ? null : (IsPasswordField ? new string('*', this.Text.Length) : this.Text);
			this._RenderedText.Text = this.LeadingHtmlTag + EscapeHtml.DoEscapeCharacters(str);
			this._RenderedCarat.Text = this.LeadingHtmlTag + this.CaratText;

			if (this.UserInterface.KeyboardFocusControl == this)
			{
				// On gaining focus the carat starts lit, and an unplaced or out-of-range carat
				// moves to the end of the rendered text.
				if (this._IsFocused == false)
				{
					// Just got the focus..
					this._IsFocused = true;
					this._IsCaratBlinkOn = true;
					this._NextCaratBlink = totalSeconds;

					if (this._CaratIndex == -1)
					{
						// Start it at the end..
						this._CaratIndex = this._RenderedText.Length;
					}
					else if (this._CaratIndex > this._RenderedText.Length)
					{
						// It was already initialized..   but now the string length
						// is shorter than the carat.
						this._CaratIndex = this._RenderedText.Length;
					}
				}


				if (totalSeconds >= this._NextCaratBlink)
				{
					this.SwitchCaratBlink();
				}
			}
			else
			{
				// Losing focus drops the selection and resets the carat to -1, so the next focus
				// starts it at the end again.
				this._HasSelection = false;
				this._IsFocused = false;
				this._IsCaratBlinkOn = false;
				this._CaratIndex = -1;
			}

			// If we have a focus..  advance the carat at a particular rate...
			base.Update(totalSeconds, frameSeconds);
		}

		protected void SwitchCaratBlink(bool forceOn = false)
		{
			// Schedules the next toggle Settings.CaratBlinksSeconds ahead; forceOn keeps the carat
			// lit right after an edit or move instead of toggling.
			this._NextCaratBlink = CoreBusServices.TotalSeconds + Settings.CaratBlinksSeconds;

			if (forceOn)
			{
				this._IsCaratBlinkOn = true;
				return;
			}

			if (this._IsCaratBlinkOn)
			{
				this._IsCaratBlinkOn = false;
			}
			else
			{
				this._IsCaratBlinkOn = true;
			}
		}

		internal override void Draw(IUIDisplayBatch spriteBatch, Point position, double totalSeconds)
		{
			// All text is tested one pixel off from where it is drawn...   this is to add some
			// slop at the edges incase the user is a bit off when clicking at the string
			position.X += TextOffsetX;
			position.Y += TextOffsetY;

			if (this.DrawFrame)
			{
				if (this.HueFill.HasValue)
				{
					this.DrawRectFilled(spriteBatch, new Rectangle(0, 0, this.Width, this.Height), this.HueFill.Value);
				}

				if (this.HueEdge.HasValue)
				{
					this.DrawRectBorder(spriteBatch, new Rectangle(0, 0, this.Width, this.Height), this.HueEdge.Value, this.BevelAmount);
				}
			}

			// If no text is rendered, also draw the descriptive text...
			if (this._RenderedText.Width == 0)
			{
				if (this._RenderedTextDescriptive?.Width > 0)
				{
					this._RenderedTextDescriptive.Draw(spriteBatch, position, this.Hue);
				}
			}

			this.Draw_TextAndCarat(spriteBatch, position);

			position.X -= TextOffsetX;
			position.Y -= TextOffsetY;

			base.Draw(spriteBatch, position, totalSeconds);
		}

		private void Draw_TextAndCarat(IUIDisplayBatch spriteBatch, Point position)
		{
			// This is the position of the carat (if it's drawn)
			// and the position of the select carat (if it's drawn)
			Point caratRenderPosition = Point.Zero;
			Point selectPosition = Point.Zero;

			if (this.HideText == false)
			{
				// If this is an editable text box..   the carat cursor makes
				// the text shift when it is near the end..
				if (this.IsEditable)
				{
					// Multi-line text is drawn from _InternalScrollY down, capped to the visible
					// height, and carat and selection are shifted up by the same scroll.
					if (this.IsMultipleLine)
					{
						this.DoScrollVertical();
						int actualScrollY = MathUtility.BoundInt(this._InternalScrollY, 0, Int16.MaxValue);

						int height = MathUtility.BoundInt(this._RenderedText.Height, 0, this.Height - (this.DrawFrame ? 3 : 0));
						this._RenderedText.Draw(
							spriteBatch,
							new Rectangle(position.X, position.Y, this._RenderedText.Width, height),
							0, this._InternalScrollY, this.Hue);

						selectPosition += this.GetCaratPositionAt(this._SelectionIndex) + new Point(0, -this._InternalScrollY);
						caratRenderPosition += this.GetCaratPositionAt(this._CaratIndex) + new Point(0, -this._InternalScrollY);
					}
					else
					{
						// The leading text scrolls away first: while _InternalScrollX is below
						// LeadingWidth only leadingX shrinks, beyond that the text scrolls by the
						// remainder. E.g. LeadingWidth 30 and scroll 50 give leadingX 0 and
						// actualScrollX 20.
						this.DoScrollHorizontal();
						int leadingX = MathUtility.BoundInt(this.LeadingWidth - this._InternalScrollX, 0, Int16.MaxValue);
						int actualScrollX = MathUtility.BoundInt(this._InternalScrollX - this.LeadingWidth, 0, Int16.MaxValue);

						int width = MathUtility.BoundInt(this._RenderedText.Width, 0, this.Width - leadingX - (this.DrawFrame ? 3 : 0));
						if (this._RenderedLeadingText != null)
						{
							this._RenderedLeadingText.Draw(
								spriteBatch,
								new Rectangle(position.X + this.PrefixWidth, position.Y, this._RenderedLeadingText.Width - this._InternalScrollX, this._RenderedLeadingText.Height),
								this._InternalScrollX, 0, this.Hue);
						}
						this._RenderedText.Draw(
							spriteBatch,
							new Rectangle(position.X + leadingX, position.Y, width, this._RenderedText.Height),
							actualScrollX, 0, this.Hue);

						// Carat positions are measured within the rendered text alone, so the
						// leading width is added back and the scroll subtracted.
						selectPosition += this.GetCaratPositionAt(this._SelectionIndex) + new Point(this.LeadingWidth - this._InternalScrollX, 0);
						caratRenderPosition += this.GetCaratPositionAt(this._CaratIndex) + new Point(this.LeadingWidth - this._InternalScrollX, 0);
					}
				}
				else
				{
					if (this._RenderedLeadingText != null)
					{
						this._RenderedLeadingText.Draw(spriteBatch, position, this.Hue);
						position.X += this._RenderedLeadingText.Width;
					}

					this._RenderedText.Draw(spriteBatch, new Rectangle(position.X, position.Y, this.Width, this.Height), 0, 0, this.Hue);
				}
			}

			// Carat and selection appear only on enabled controls; during a mouse drag the carat
			// is drawn regardless of the blink phase.
			if (this.IsEnabled)
			{
				// Translate to the screen...
				selectPosition += position;
				Point caratScreenPosition = caratRenderPosition + position;

				if (this._IsDragInProgress)
				{
					// Draw the carat...   but always draw the carat in mouse drag mode
					this.DrawSelection(spriteBatch, caratScreenPosition, selectPosition);
					this.DrawCarat(spriteBatch, position, caratRenderPosition);
				}
				else
				{
					if (this._IsCaratBlinkOn)
					{
						// Draw the carat...
						this.DrawCarat(spriteBatch, position, caratRenderPosition);
					}

					if (this._HasSelection)
					{
						// Draw the selection...
						this.DrawSelection(spriteBatch, caratScreenPosition, selectPosition);
					}
				}				
			}
		}

		private void DrawCarat(IUIDisplayBatch spriteBatch, Point position, Point caratPosition)
		{
			// Clips to the control's box, starting one pixel left, so a carat scrolled past the
			// edge is hidden.
			Rectangle scissorRect = new Rectangle(position.X - 1, position.Y, this.Width, (this.Height - 3));
			spriteBatch.SetScissorRect(scissorRect);
			this._RenderedCarat.Draw(spriteBatch, caratPosition + position, this.Hue);
			spriteBatch.SetScissorRect(null);
		}

		/// <summary>
		/// A selection across lines is drawn in up to three parts: the first line from its point to
		/// the right edge, one full-width block for lines in between, and the last line from the
		/// left edge to its point.
		/// </summary>
		private void DrawSelection(IUIDisplayBatch spriteBatch, Point p0, Point p1)
		{
			if (this.IsMultipleLine)
			{
				Point first, last;

				if (p0.Y < p1.Y)
				{
					first = p0;
					last = p1;
				}
				else if (p0.Y > p1.Y)
				{
					first = p1;
					last = p0;
				}
				else
				{
					this.DrawSelectionLine(spriteBatch, p0, p1, true);
					return;
				}

				// Gap between the bottom of the first line and the top of the last; it is positive
				// only when at least one whole line lies between them.
				int tallness = last.Y - first.Y - this._RenderedCarat.Height - 1;
				this.DrawSelectionLine(spriteBatch, first, new Point(this.ScreenX + this.Width, first.Y), false);

				if (tallness > 0)
				{
					this.DrawSelectionRect(spriteBatch, new Rectangle(0, first.Y  - this.ScreenY + this._RenderedCarat.Height - 1, this.Width, tallness + 1));
				}

				this.DrawSelectionLine(spriteBatch, new Point(this.ScreenX, last.Y), last, true);
			}
			else
			{
				this.DrawSelectionLine(spriteBatch, p0, p1, true);
			}
		}

		/// <summary>
		/// Orders the two x values, converts them to control-local x and trims the band to the left
		/// edge and to the width less a frame pixel.
		/// </summary>
		private void DrawSelectionLine(IUIDisplayBatch spriteBatch, Point caratPosition, Point selectionPosition, bool extraPixelHigh)
		{
			int fromX = selectionPosition.X;
			int toX = caratPosition.X;

			if (caratPosition.X < selectionPosition.X)
			{
				int tmp = fromX;
				fromX = toX;
				toX = tmp;
			}

			int rampX = MathUtility.BoundInt(fromX, 0, Int16.MaxValue);
			int x = rampX - this.ScreenX;
			int width = MathUtility.BoundInt(toX - rampX, 0, this.Width - x);

			if (x < 0)
			{
				// Draw off the left edge...
				width += x;
				x = 0;
			}
			if (fromX < 0)
			{
				x += 2;
				width -= 2;
			}
			if (x + width > this.Width - (this.DrawFrame ? 1 : 0))
			{
				width = this.Width - (this.DrawFrame ? 1 : 0) - x;
			}

			// The band starts a pixel above the carat's top and is as tall as the carat, one pixel
			// more when extraPixelHigh is set.
			this.DrawSelectionRect(spriteBatch, new Rectangle(x, caratPosition.Y - this.ScreenY - 1, width, this._RenderedCarat.Height + (extraPixelHigh ? 1 : 0)));
		}

		private void DrawSelectionRect(IUIDisplayBatch spriteBatch, Rectangle area)
		{
			// Clamps the rectangle to the control's bounds; one lying wholly outside ends with a
			// negative size and is skipped.
			if (area.X < 0)
			{
				area.Width += area.X;
				area.X = 0;
			}
			if (area.Y < 0)
			{
				area.Height += area.Y;
				area.Y = 0;
			}
			if (area.X + area.Width > this.Width)
			{
				area.Width = this.Width - area.X;
			}
			if (area.Y + area.Height > this.Height)
			{
				area.Height = this.Height - area.Y;
			}
			if (area.Width < 0 || area.Height < 0)
			{
				return;
			}

			this.DrawRectFilled(spriteBatch, area, this.SelectionHue);
		}

		private Point GetCaratPositionAt(int index)
		{
			// Returns the character's top-left one pixel to the left, so the carat sits just
			// before it; the end of text uses the end position, and index 0 of non-empty text,
			// negative or past-end indices give (-1, 0).
			if (index > 0 && index < this._RenderedText.Length)
			{
				return new Point((int)this._RenderedText[index].Position.X, (int)this._RenderedText[index].Position.Y) - new Point(1, 0);
			}

			if (index == this._RenderedText.Length)
			{
				return this._RenderedText.GetPositionAtEndOfText() - new Point(1, 0);
			}

			return new Point(-1, 0);
		}

		private void DoScrollHorizontal()
		{
			// Scrolls a pixel at a time: left while the carat is left of the view, right while it
			// reaches the last visible pixel, then back left while the text end would leave empty
			// space. Text that fits together with leading width, carat and frame resets the scroll
			// to 0.
			if (this.IsEditable && this.IsMultipleLine == false)
			{
				int renderLength = (this._RenderedText?.Width ?? 0) + this.LeadingWidth + (this._RenderedCarat?.Width ?? 0) + (this.DrawFrame ? 3 : 0);
				if (renderLength <= this.Width)
				{
					// no need to scroll..
					this._InternalScrollX = 0;
					return;
				}

				int maxVisibleWidth = this.Width - this.LeadingWidth - (this.DrawFrame ? 3 : 0);

				while (this._InternalScrollX > 0 && (this.GetCaratPositionAt(this._CaratIndex).X - this._InternalScrollX) < 0)
				{
					this._InternalScrollX = MathUtility.BoundInt(_InternalScrollX - 1, 0, Int16.MaxValue);
				}

				while (this.GetCaratPositionAt(this._CaratIndex).X - this._InternalScrollX >= maxVisibleWidth - 1)
				{
					this._InternalScrollX = MathUtility.BoundInt(_InternalScrollX + 1, 0, Int16.MaxValue);
				}

				while (this._InternalScrollX > 0 && (renderLength - this._InternalScrollX - this.LeadingWidth - (this.DrawFrame ? 3 : 0)) < maxVisibleWidth)
				{
					this._InternalScrollX--;
				}
			}
		}

		private void DoScrollVertical()
		{
			// Acts only after a keyboard move, scrolling just enough to bring the carat's line to
			// the top or bottom edge of the view.
			if (this.IsEditable && this.IsMultipleLine && this._LastMoveWasWithKeyboard)
			{
				int selectedTop = this.GetCaratPositionAt(this._CaratIndex).Y;
				int selectedBottom = selectedTop + this._RenderedCarat?.Height ?? 0;

				int renderHeight = (this._RenderedText?.Height ?? 0) + (this.DrawFrame ? 3 : 0);
				
				// The scroll resets only when both the whole text and the carat's bottom fit
				// inside the control.
				if (renderHeight <= this.Height && selectedBottom <= this.Height)
				{
					// no need to scroll..
					this._InternalScrollY = 0;
					return;
				}

				int maxVisibleHeight = this.Height - (this.DrawFrame ? 3 : 0);

				if (selectedTop - this._InternalScrollY < 0)
				{
					this._InternalScrollY = selectedTop;
					return;
				}

				if (selectedBottom - this._InternalScrollY > maxVisibleHeight)
				{
					this._InternalScrollY = selectedBottom - maxVisibleHeight;
					return;
				}
			}
		}

		protected override void KeyboardEventPress(InputEventKeyboard e)
		{
			// Any exception while handling a key is logged through Tracer.Critical rather than
			// passed to the caller.
			try
			{
				// Ctrl+V without Shift or Alt pastes: the selection is removed, the clipboard text
				// is reduced to characters 32 to 127, digits only for numeric fields, and cut to
				// what MaxCharCount leaves room for.
				if (this.AllowClipboardPaste && e.KeyCode == Keys.V && e.Control && !e.Shift && !e.Alt)
				{
					if (this._HasSelection)
					{
						this._LastMoveWasWithKeyboard = true;

						// Delete the selection..
						this._CaratIndex = this.DeleteSelectionAndReturnNewCaratIndex();
					}

					string paste = ClipboardService.GetText();
					paste = this.SanitizeInput(paste);

					if (this.IsNumericOnly)
					{
						paste = new string(Array.FindAll(paste.ToCharArray(), Char.IsNumber));
					}

					// MaxCharCount 0 means no limit. E.g. limit 10 with 7 chars present and 5
					// pasted: 12 >= 10, so only the first 3 are inserted; with 10 chars present
					// nothing is.
					if (this.MaxCharCount != 0 && this._Text.Length + paste.Length >= this.MaxCharCount)
					{
						int count = this.MaxCharCount - this._Text.Length;

						if (count <= 0)
						{
							return;
						}

						paste = paste.Substring(0, count);
					}

					this._Text = this._Text.Insert(this._CaratIndex, paste);
					this._CaratIndex += paste.Length;

					this.SwitchCaratBlink(true);

					if (this.OnEdit != null)
					{
						this.OnEdit(this);
					}

					e.Handled = true;
				}
				else if (e.IsChar)
				{
					// Non-digits are rejected in numeric fields before the selection is touched,
					// so the selection survives.
					if (this.IsNumericOnly && Char.IsNumber(e.KeyChar) == false)
					{
						return;
					}

					// Delete the highlighted region if found
					if (this._HasSelection)
					{
						this._LastMoveWasWithKeyboard = true;
						this._CaratIndex = this.DeleteSelectionAndReturnNewCaratIndex();
					}

					// Checked after the selection is removed, so typing over a selection in a full
					// field can still replace it.
					if (this.MaxCharCount != 0 && this._Text.Length >= this.MaxCharCount)
					{
						return;
					}

					// this takes care of normal input, but it doesn't take care of "Control" or "Alt" or other flags
					if (e.KeyChar >= ' ')
					{
						this._LastMoveWasWithKeyboard = true;
						string newStr = e.KeyChar.ToString();
						this._Text = this._Text.Insert(this._CaratIndex, newStr);
						this._CaratIndex++;
						this.SwitchCaratBlink(true);

						if (this.OnEdit != null)
						{
							this.OnEdit(this);
						}
					}
				}
				else
				{
					switch (e.KeyCode)
					{
						case Keys.Tab:
							// Tab moves focus to the parent's next control, or the previous one
							// with Shift.
							this.Parent?.KeyboardTabToNextFocus(this, e.Shift);
							break;
						case Keys.Enter:
							// A newline is inserted only in multi-line fields that allow it and
							// have room; OnEnter and the parent's KeyboardReturn are notified
							// either way.
							if (this.IsMultipleLine && this.AllowNewLineCharsIfMultiLine && (this.MaxCharCount == 0 || this._Text.Length < this.MaxCharCount))
							{
								this._LastMoveWasWithKeyboard = true;
								this._Text = this._Text.Insert(this._CaratIndex++, "\n");
								this.SwitchCaratBlink(true);

								if (this.OnEdit != null)
								{
									this.OnEdit(this);
								}
							}

							// Calls OnEnter (aka Changed) and notifies the parent that enter was pressed...
							if (this.OnEnter != null)
							{
								this.OnEnter(this._Text);
							}

							this.Parent?.KeyboardReturn(this.EntryID, this._Text);
							break;
						case Keys.Back:
							this._LastMoveWasWithKeyboard = true;
							// Backspace removes the selection or the character before the carat;
							// OnEdit fires even when nothing changed, except when the carat sits
							// at 0 in non-empty text.
							if (this._HasSelection)
							{
								// Delete the selection
								this._CaratIndex = this.DeleteSelectionAndReturnNewCaratIndex();
							}
							else if (string.IsNullOrEmpty(this.Text) == false)
							{
								if (this._CaratIndex <= 0)
								{
									break;
								}

								this._Text = this.Text.Remove(this._CaratIndex - 1, 1);
								this._CaratIndex--;
							}

							if (this.OnEdit != null)
							{
								this.OnEdit(this);
							}

							this.SwitchCaratBlink(true);
							break;
						case Keys.Delete:
							this._LastMoveWasWithKeyboard = true;
							if (this._HasSelection)
							{
								// Delete the selection
								this._CaratIndex = this.DeleteSelectionAndReturnNewCaratIndex();
							}
							else if (string.IsNullOrEmpty(this.Text) == false)
							{
								// Nothing follows the carat to delete; otherwise the carat stays
								// put and the following text moves up to it.
								if (this._CaratIndex >= this._RenderedText.Length)
								{
									break;
								}

								this._Text = this.Text.Remove(this._CaratIndex, 1);
							}

							if (this.OnEdit != null)
							{
								this.OnEdit(this);
							}

							this.SwitchCaratBlink(true);
							break;
						case Keys.Left:
							this._LastMoveWasWithKeyboard = true;
							this._SavedXForUpDnArrowCaratMovement = -1;

							// Left and Right clear the selection in every case but move the carat
							// only when AllowRepositionOfCaratWithArrowKeys is set, bounded to 0
							// and the rendered length.
							if (this._HasSelection)
							{
								this._HasSelection = false;
							}

							if (this.AllowRepositionOfCaratWithArrowKeys == false)
							{
								break;
							}

							if (this._CaratIndex > 0)
							{
								this._CaratIndex--;
							}
							this.SwitchCaratBlink(true);
							break;

						case Keys.Right:
							this._LastMoveWasWithKeyboard = true;
							this._SavedXForUpDnArrowCaratMovement = -1;
							if (this._HasSelection)
							{
								this._HasSelection = false;
							}

							if (this.AllowRepositionOfCaratWithArrowKeys == false)
							{
								break;
							}

							if (this._CaratIndex < this._RenderedText.Length)
							{
								this._CaratIndex++;
							}

							this.SwitchCaratBlink(true);
							break;
						case Keys.Up:
						case Keys.Down:
							this._LastMoveWasWithKeyboard = true;

							if (this.IsMultipleLine == false)
							{
								break;
							}

							// Carat is always on the top left of the char...
							// figure out where the carat is, and line up X
							Point lastCaratPosition = this.GetCaratPositionAt(this._CaratIndex);

							// Moves a line by probing the saved column a little less than a
							// character height above, or a little more below, and asking
							// GetMouseCaratPosition for the index there, with scroll taken off
							// because that method adds it back. E.g. CharHeight 12 and carat y 24:
							// Up probes y 14, Down y 38.
							if (this._SavedXForUpDnArrowCaratMovement == -1)
							{
								this._SavedXForUpDnArrowCaratMovement = lastCaratPosition.X + 1;
							}

							RenderedTextChar? nearestChar = this.GetNearestChar(this._CaratIndex);
							if (nearestChar != null)
							{
								int yValue = (int)(e.KeyCode == Keys.Up ? -(nearestChar.Value.CharHeight - 2) : (nearestChar.Value.CharHeight + 2));
								int gotoY = lastCaratPosition.Y - this._InternalScrollY + yValue;
								this._CaratIndex = this.GetMouseCaratPosition(this._SavedXForUpDnArrowCaratMovement, gotoY);
							}
							break;
					}
				}
			}
			catch (Exception e1)
			{
				Tracer.Critical(e1.Message);
			}
		}

		/// <summary>
		/// Keeps only characters 32 through 127, so newlines, tabs and any character above 127 are
		/// dropped.
		/// </summary>
		private string SanitizeInput(string ch)
		{
			// Remove unacceptable chars...
			StringBuilder strOut = new StringBuilder();

			for (int i = 0; i < ch.Length; i++)
			{
				if (ch[i] >= 32 && ch[i] <= 127)
				{
					strOut.Append(ch[i]);
				}
			}

			return strOut.ToString();
		}

		private RenderedTextChar? GetNearestChar(int index)
		{
			// At the end of text the last character stands in; empty text or a negative index
			// yields null.
			if (index >= this._RenderedText.Length)
			{
				index--;
			}

			if (index < 0)
			{
				return null;
			}

			return this._RenderedText[index];
		}

		/// <summary>
		/// Removes the span between carat and anchor and returns its lower end, where the carat
		/// belongs afterwards; an empty selection removes nothing and returns the carat, and
		/// _HasSelection is cleared in every case.
		/// </summary>
		private int DeleteSelectionAndReturnNewCaratIndex()
		{
			int oldIndex = this._CaratIndex;

			if (this._HasSelection)
			{
				if (this._SelectionIndex < this._CaratIndex)
				{
					this._Text = this._Text.Remove(this._SelectionIndex, this._CaratIndex - this._SelectionIndex);
					oldIndex = this._SelectionIndex;
				}
				else if (this._CaratIndex < this._SelectionIndex)
				{
					this._Text = this._Text.Remove(this._CaratIndex, this._SelectionIndex - this._CaratIndex);
					oldIndex = this._CaratIndex;
				}
			}

			this._HasSelection = false;

			return oldIndex;
		}

		protected int GetMouseCaratPosition(int x, int y)
		{
			// Undoes the text offset, scroll and leading width, adding one pixel of slop, to turn
			// a control-local point into text coordinates.
			int testX = x - this.TextOffsetX + this._InternalScrollX + 1;
			testX -= this.LeadingWidth;
			int textY = y - this.TextOffsetY + this._InternalScrollY + 1;

			// Points above the text are moved to the top-left corner of the text.
			if (textY < 0)
			{
				textY = 0;
				testX = 0;
			}

			// If there is no text, just return the first char for the index..
			int newCaratIndex = this._RenderedText.Length;

			// Figure out where the user clicked..
			if (this.IsMultipleLine)
			{
				// Multi-line: rows above the point are skipped, and if the next character starts a
				// lower line, this line's last character is taken for a point past its end.
				for (int i = 0; i < this._RenderedText.Length; i++)
				{
					RenderedTextChar renderedChar = this._RenderedText[i];
					// Check the row the text is on...
					if (textY > renderedChar.Position.Y + renderedChar.CharHeight)
					{
						continue;
					}
					
					// Check the x
					if (testX < renderedChar.Position.X + (renderedChar.CharWidth / 2f))
					{
						newCaratIndex = i;
						break;
					}

					if (i < this._RenderedText.Length - 1 && textY < this._RenderedText[i + 1].Position.Y)
					{
						// Check to see if at the end of a line...
						newCaratIndex = i;
						break;
					}
				}
			}
			else
			{
				for (int i = 0; i < this._RenderedText.Length; i++)
				{
					RenderedTextChar renderedChar = this._RenderedText[i];
					// Picks the first character whose midpoint lies right of the point, and no
					// match leaves the text length, the end. E.g. a char at x 20 and width 8: x 23
					// gives its index, x 24 moves on.
					if (testX < renderedChar.Position.X + (renderedChar.CharWidth / 2f))
					{
						newCaratIndex = i;
						break;
					}
				}
			}

			return newCaratIndex;
		}
	}
}
