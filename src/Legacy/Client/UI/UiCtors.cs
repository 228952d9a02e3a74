/*
 * Builds common UI controls with preset hues, bevels and HTML-styled captions. The controls are
 * buttons, frames, labels, selectors, text entries and checkboxes. Each helper adds the control to
 * a parent at a given position and returns it for further setup. Several helpers take the result
 * from parent.ChildLast right after ChildAdd, so they rely on the new control being the last child
 * at that moment. The composite builders call simpler helpers in sequence and place later controls
 * from the positions of earlier ones. The title-screen button, frame, label and text-entry helpers
 * accept a null parent and return the control unattached; the others dereference parent directly.
 */
using System;
using BELRIRA.Assets;
using BELRIRA.Core.Extensions;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Core.UI.Interfaces;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.UI.Controls;
using BELRIRA.Legacy.Entities.Yserbius;

using Microsoft.Xna.Framework;

namespace BELRIRA.Legacy.Client.UI
{
	internal static class UiCtors
	{
		#region Button
		/// <summary>
		/// Shared path for the plain grey-style buttons: bevel 1 and shadowed text. The caption is
		/// used as given, so callers wrap it in HTML first.
		/// </summary>
		private static UiButton InternalCreateButton(IParent parent, int x, int y, int w, int h, string caption, Color edgeHue, Color fillHue, AControl.ControlEventHandler onClick = null)
		{
			parent.ChildAdd(x, y, new UiButton(w, h, caption, onClick)
			{
				DrawTextShadow = true,
				HueEdge = edgeHue, HueFill = fillHue,
				BevelAmount = 1,
			});

			// The "as" cast yields null if the last child is not a UiButton.
			return (parent.ChildLast as UiButton);
		}


		internal static UiButton CreateButton_SimpleGrey(IParent parent, int x, int y, int w, int h, string caption, AControl.ControlEventHandler onClick = null)
			=> InternalCreateButton(parent, x, y, w, h, Html.Build(Html.SpanDefaultEee, caption), Colors.GreyMedium, Colors.GreyMedium, onClick);

		/// <summary>
		/// Same shape as InternalCreateButton, but uses bevel 2 and a hover hue, and assigns the
		/// big-button sound to Noise.
		/// </summary>
		internal static UiButton CreateButton_BigGallery(IParent parent, int x, int y, int w, int h, string caption, AControl.ControlEventHandler onClick = null)
		{
			parent.ChildAdd(x, y, new UiButton(w, h, Html.Build(Html.SpanLargeDdd, caption), onClick)
			{
				BevelAmount = 2,
				DrawTextShadow = true,
				HueEdge = new Color(64, 64, 64),
				HueFill = new Color(64, 64, 64),
				HueOver = new Color(70, 70, 70),

				Noise = ELegacySound.UI_Button_Big,
			});

			return (parent.ChildLast as UiButton);
		}

		/// <summary>
		/// Builds the button before attaching it, so a null parent still returns a working,
		/// unattached button.
		/// </summary>
		internal static UiButton CreateButton_TitleScreen(IParent parent, int x, int y, int w, int h, string caption, AControl.ControlEventHandler onClick)
		{
			var btn = new UiButton(w, h, Html.Build(Html.SpanLargeGold, caption), onClick)
			{
				DrawTextShadow = true,
				HueEdge = new Color(164, 101, 4),
				HueFill = new Color(52, 55, 72),
				HueOver = new Color(64, 70, 90),
				BevelAmount = 2
			};

			if (parent != null)
				parent.ChildAdd(x, y, btn);

			return btn;
		}


		internal static UiButton CreateButton_Standard(this IParent parent, int btnX, int btnY, int btnWidth, int btnHeight, string caption, Color colColor, Color? fontHue = null, AControl.ControlEventHandler onClick = null)
		{
			// A null fontHue becomes white, converted to a hex colour at full alpha for the
			// caption span.
			var index = Colors.GetHexFromColor(fontHue ?? Color.White, 1.0f);

			parent.ChildAdd(btnX, btnY, new UiButton(btnWidth, btnHeight, Html.Build(Html.Span(index, false, 0), caption), onClick)
			{
				// The bevel is 128 + 1 = 129, the same value CreateFrameBevelOutline produces.
				HueEdge = colColor, HueFill = colColor,
				BevelAmount = 128 + 1,
			});

			return (parent.ChildLast as UiButton);
		}


		internal static IconInput CreateButtonFancyHiRes(IParent parent, int x, int y, string caption, Color buttonHue, AControl.ControlEventHandler onClick = null, bool isEnabled= true, int id = 0)
		{
			// The "up" texture is always set; the hover and pressed textures, ID, press offset and
			// hue are set only when enabled, so a disabled button shows a single state.
			var textures = BelriraTexture.FromFile("Common/Textures/DungeonUI/btns-skills.png", null, false, false);

			var btn = parent.ChildAdd(x, y, new IconInput(textures.GetNamedLocalTexture("up"), null).SubscribeToMouseClickLMB(onClick)) as IconInput;

			if (isEnabled)
			{
				btn.ID = id;
				btn.SetTextures(textures.GetNamedLocalTexture("over"), textures.GetNamedLocalTexture("down"), null);
				btn.ChildrenOffsetOnMouseDown = 1;
				btn.Hue = buttonHue.MultiplyHue(1.1f);
			}

			// The caption sits 3 units down across the full button width, styled with
			// SpanDefault111 when enabled and SpanDefault666 when not.
			btn.ChildAdd(0, 3, new Label(btn.Width, 10, Html.Build(Html.Center, isEnabled ? Html.SpanDefault111 : Html.SpanDefault666, caption), collapse: false));

			return btn;
		}


		internal static UiButton CreateButton_StandardTab(this IParent parent, int x, int y, int w, int h, string caption, Color buttonHue)
		{
			// No font hue is passed, so tab captions are white.
			var uiButton = CreateButton_Standard(parent, x, y, w, h, caption, buttonHue);
			uiButton.DrawAsTab = true;

			return uiButton;
		}

		internal static UiButton CreateButton_Close(this IParent parent, AControl.ControlEventHandler onClick)
		{
			// Places a 14×11 button 3 units in from the top-right corner; for a parent 200 wide, x
			// = 200 − 17 = 183. The styled "X" is wrapped again in the standard white span, and
			// onClick is subscribed afterwards rather than passed in.
			UiButton button = CreateButton_Standard(parent, parent.Width - 14 - 3, 3, 14, 11, Html.Build(Html.SpanDefaultFff, "X"), Colors.ThiefRed);
			button.SubscribeToMouseClickLMB(onClick);
			return button;
		}


		internal static Frame CreateFrame(IParent parent, int x, int y, int w, int h, Color edgeHue, Color fillHue)
		{
			Frame frame = new Frame(w, h)
			{
				HueFill = fillHue,
				HueEdge = edgeHue,
			};

			if (parent != null)
				parent.ChildAdd(x, y, frame);

			return frame;
		}

		internal static Frame CreateFrameBevel(this IParent parent, int x, int y, int w, int h, Color edgeHue, Color fillHue, int bevelAmount = -1)
		{
			Frame frame = CreateFrame(parent, x, y, w, h, edgeHue, fillHue);
			// The default of -1 is passed straight to BevelAmount.
			frame.BevelAmount = bevelAmount;
			return frame;
		}

		internal static Frame CreateFrameBevelOutline(IParent parent, int x, int y, int w, int h, Color edgeHue, Color fillHue)
		{
			Frame frame = CreateFrameBevel(parent, x, y, w, h, edgeHue, fillHue, 1);
			// Bevel 1 plus 128 gives 129.
			frame.BevelAmount += 128;
			return frame;
		}


		internal static Label CreateHorizSelector(IParent parent, int idx, int x, int y, int w, int h, AControl.ControlEventHandler onLast = null, AControl.ControlEventHandler onNext = null, bool canEdit = false, string defaultText = null)
		{
			Frame frame;

			// The side buttons are 1.2 times the height, truncated; h = 20 gives 24.
			int lrSize = (int)(h * 1.2f);

			if (canEdit)
			{
				// Each statement chain reads ChildLast immediately after its button is added. Both
				// buttons get the same idx, so one handler can tell selectors apart.
				InternalCreateButton(parent, x, y, lrSize, h-1, Html.Build(Html.SpanDefaultEee, "-"), Colors.EdgeBlack, Colors.GreyMedium); parent.ChildLast.SubscribeToMouseClickLMB(onLast); parent.ChildLast.ID = idx;
				InternalCreateButton(parent, ((x+w)-lrSize), y, lrSize, h-1, Html.Build(Html.SpanDefaultEee, "+"), Colors.EdgeBlack, Colors.GreyMedium); parent.ChildLast.SubscribeToMouseClickLMB(onNext); parent.ChildLast.ID = idx;

				// The frame starts one unit inside the left button and is two units wider than the
				// gap, so it overlaps each button by one unit. Example: x = 0, w = 100, lrSize =
				// 24 puts the buttons at 0 and 76 and the frame at 23 with width 54, ending at 77.
				frame = parent.ChildAdd(x + lrSize-1, y, new Frame(w - lrSize * 2 + 2, h)
				{
					HueEdge = Colors.EdgeBlack,
					HueFill = Colors.WhiteOff
				});
			}
			else
			{
				// flat
				frame = parent.ChildAdd(x, y, new Frame(w, h)
				{
					HueEdge = Colors.EdgeBlack,
					HueFill = Colors.GreyLighter
				});
			}

			// The label starts 6 units down and is 8 units shorter than the frame; the caption is
			// set after construction, and null text becomes empty.
			Label label = frame.ChildAdd(0, 6, new Label(frame.Width, frame.Height - 8, string.Empty, false));
			label.Caption = defaultText ?? string.Empty;
			return label;
		}

		internal static Label CreateHorizSelectorNew(IParent parent, int idx, int x, int y, int w, int h, AControl.ControlEventHandler onPrev, AControl.ControlEventHandler onNext, bool canEdit, string defaultText = null)
		{
			Frame frame;

			int lrSize = 0;

			if (canEdit)
			{
				// The buttons go below the frame, each half the width minus one. With w = 100 they
				// are 49 wide, at x and x + 51, leaving a 2-unit gap.
				lrSize = (w / 2) - 1;

				InternalCreateButton(parent, x, y + h + 1, lrSize, h - 1, Html.Build(Html.SpanDefaultEee, "Prev"), Colors.EdgeBlack, Colors.GreyMedium); parent.ChildLast.SubscribeToMouseClickLMB(onPrev); parent.ChildLast.ID = idx;
				InternalCreateButton(parent, ((x + w) - lrSize), y + h + 1, lrSize, h - 1, Html.Build(Html.SpanDefaultEee, "Next"), Colors.EdgeBlack, Colors.GreyMedium); parent.ChildLast.SubscribeToMouseClickLMB(onNext); parent.ChildLast.ID = idx;
			}

			// flat
			frame = parent.ChildAdd(x, y, new Frame(w, h)
			{
				HueEdge = Colors.EdgeBlack,
				HueFill = Colors.WhiteOff
			});

			// ChildLast is the frame just added; read-only selectors switch it to a grey fill.
			if (!canEdit)
				(parent.ChildLast as Frame).HueFill = Colors.GreyLighter;

			int yoffset = 4;

			Label label = frame.ChildAdd(0, yoffset, new Label(frame.Width, frame.Height - yoffset, string.Empty, false));
			label.Caption = defaultText ?? string.Empty;
			return label;
		}


		internal static Label CreateLabel(this IParent parent, string caption, int x, int y, int w, int h = 0, bool drawTextShadow = true, bool collapse = true)
		{
			var label = new Label(w, h, caption, collapse).SetDrawTextShadow(drawTextShadow);
			if (parent != null)
				parent.ChildAdd(x, y, label);

			return label;
		}

		/// <summary>
		/// The label height is frame height − 8 whatever textYOffset is, and the label, not the
		/// frame, is returned.
		/// </summary>
		internal static Label CreateLabelFramed(IParent parent, int x, int y, int w, int h, int textYOffset)
		{
			Frame frame = parent.ChildAdd(x, y, new Frame(w, h)
			{
				HueEdge = Colors.EdgeBlack,
				HueFill = Colors.WhiteOff
			});

			return frame.ChildAdd(0, textYOffset, new Label(frame.Width, frame.Height - 8, string.Empty, false));
		}

		internal static Label CreateLabelFramedWithLessMoreBtns(IParent parent, int x, int y, int w, int h, int textYOffset, bool hasBtns, int btnWidth, int btnSpacing, int btnLocalID, AControl.MouseEventHandlerPositionBtn onLess, AControl.MouseEventHandlerPositionBtn onMore)
		{
			Label label = CreateLabelFramed(parent, x, y, w, h, textYOffset);

			if (hasBtns)
			{
				// The buttons sit to the right of the frame. With w = 60, btnWidth = 12 and
				// btnSpacing = 2, minus goes at x + 62 and plus at x + 76. These buttons use the
				// positional mouse handler and carry btnLocalID.
				InternalCreateButton(parent, x + w + btnSpacing, y, btnWidth, h, Html.Build(Html.SpanDefaultEee, "-"), Colors.EdgeBlack, Colors.GreyMedium); parent.ChildLast.SubscribeToMouseClick(onLess); parent.ChildLast.ID = btnLocalID;
				InternalCreateButton(parent, x + w + btnWidth + btnSpacing*2, y, btnWidth, h, Html.Build(Html.SpanDefaultEee, "+"), Colors.EdgeBlack, Colors.GreyMedium); parent.ChildLast.SubscribeToMouseClick(onMore); parent.ChildLast.ID = btnLocalID;
			}

			return label;
		}


		internal static void CreateLabelShaded(this IParent parent, string text, int x, int y, int width = 120, Color? backdrop = null, bool collapse=true)
		{
			// Three copies of the text are added rear first: at (−2, +2), then (−1, +1), then the
			// plain front copy at (x, y). Together they give a stepped shadow.
			parent.ChildAdd(x-2, y+2, new Label(width, 16, Html.Build(Html.SpanLargeRear(backdrop), text), collapse));
			parent.ChildAdd(x-1, y+1, new Label(width, 16, Html.Build(Html.SpanLargeMid(backdrop), text), collapse));
			parent.ChildAdd(x, y, new Label(width, 16, Html.SpanLarge000 + text, collapse));
		}

		internal static Label CreateLabelLarge(IParent parent, string text, int x, int y, int width = 120)
			=> CreateLabel(parent, Html.Build(Html.SpanLargeEeeOutline, text), x, y, width, 18);



		#endregion

		#region TextEntry

		internal static TextEntry CreateTextEntry(this IParent parent, int x, int y, int w, int h, string text, int maxCharCount, bool isPassword = false, bool isNumericOnly = false, bool isMultiLine=false)
		{
			// Uses a movable-caret entry whose text is prefixed with a black default-font span, on
			// a light grey (224) fill.
			TextEntry entry = new TextEntryMoveableCarat(w, h, Color.White, 0, maxCharCount, text, isMultiLine)
			{
				LeadingHtmlTag = "<span style='color: #000; font: default;'>",

				IsPasswordField = isPassword,
				IsNumericOnly = isNumericOnly,
				HueEdge = Colors.EdgeBlack,
				HueFill = Color.FromNonPremultiplied(224, 224, 224, 255)
			};

			if (parent != null)
				parent.ChildAdd(x, y, entry);

			return entry;
		}



		#endregion

		#region Checkbox

		internal static UiCheckbox CreateCheckbox(this IParent parent, string caption, int x, int y, int w, int h, bool defaultValue, bool checkboxIsPrefix=false)
		{
			UiCheckbox box;

			if (checkboxIsPrefix)
			{
				// Checkbox first: a 24×11 box raised 2 units, with the label 27 units to its right
				// taking the remaining w − 27.
				box = parent.ChildAdd(x, y-2, new UiCheckbox(24, 11, defaultValue, null, null));
				parent.ChildAdd(x + 27, y, new Label(w - 27, 10, Html.Build(Html.SpanDefault111, caption), true) { DrawTextShadow = false});
			}
			else
			{
				parent.ChildAdd(x, y, new Label(w - 27, 10, Html.Build(Html.SpanDefault111, caption), true) { DrawTextShadow = false });
				// Label first: the box is placed 3 units past the label's Right and 2 units above
				// its Y, read from ChildLast just after the label is added.
				box = parent.ChildAdd(parent.ChildLast.Right + 3, parent.ChildLast.Y-2, new UiCheckbox(24, 11, defaultValue, null, null));
			}

			return box;
		}

		#endregion
	}
}
