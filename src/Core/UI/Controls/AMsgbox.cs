/*
 * Message box callback shapes: an action that receives the box itself, and an OK handler that
 * receives the prompt and the entered text. AMsgbox is the box Msgbox opens: a modal frame in the
 * middle of the screen, on top of everything and dimming what is behind it, with the message and a
 * row of buttons under it (and, for a prompt, a text entry between them). A click on a button
 * closes the box and then calls the button's action with it; a box without buttons closes on a
 * click on it. Enter in a prompt's text entry
 * counts as its first button. Disposing the box, by a button or by code, reports it closed to
 * Msgbox.
 */
using BELRIRA.Assets;
using BELRIRA.Core.Constants;
using BELRIRA.Core.Data;
using BELRIRA.Core.IO;
using BELRIRA.Core.Network;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Text;
using Microsoft.Xna.Framework;

namespace BELRIRA.Core.UI.Controls
{
	internal delegate void MsgboxAction(AMsgbox msgbox);

	internal delegate void UiMsgboxPromptOkHandler(PromptString prompt, string promptValue);

	internal class AMsgbox : Frame
	{
		private const int BoxWidth = 220;
		private const int Margin = 8;
		private const int ButtonHeight = 15;

		private readonly MsgboxBtnDef[] _Buttons;
		private readonly TextEntry _Entry;

		internal override bool HandlesMouseInput => true;

		/// <summary>
		/// entry, when given, is placed between the message and the buttons.
		/// </summary>
		internal AMsgbox(string message, MsgboxBtnDef[] buttons, TextEntry entry = null)
			: base(BoxWidth, 0, Colors.UiNeutralGold, Colors.UiNeutralShadow)
		{
			_Buttons = buttons ?? new MsgboxBtnDef[0];
			_Entry = entry;
			IsModal = true;
			DimBehind = true;
			Layer = UILayer.Top;
			BevelAmount = CONST_BEVEL_BLACK_EDGE + 1;

			int y = Margin;
			Label text = ChildAdd(Margin, y, new Label(Width - Margin * 2, 10, Html.Build(Html.Center, Html.SpanDefaultEee, message)) { DrawTextShadow = true });
			y = text.Bottom + Margin;

			if (_Entry != null)
			{
				ChildAdd(Margin, y, _Entry);
				y = _Entry.Bottom + Margin;
			}

			// A box without buttons (the kick's and the shutdown's) closes on a click on it.
			if (_Buttons.Length == 0)
			{
				SubscribeToMouseClickLMB(c => Dispose());
			}
			else
			{
				int gap = 4;
				int w = System.Math.Min(70, (Width - Margin * 2 - gap * (_Buttons.Length - 1)) / _Buttons.Length);
				int x = (Width - (w * _Buttons.Length + gap * (_Buttons.Length - 1))) / 2;
				foreach (MsgboxBtnDef def in _Buttons)
				{
					MsgboxBtnDef button = def;
					ChildAdd(x, y, new Button(w, ButtonHeight, Html.Build(Html.SpanDefault000, button.Name), c => Choose(button))
					{
						HueEdge = Colors.UiNeutralShadowOffset,
						HueFill = Colors.GreyLightest,
					});
					x += w + gap;
				}
				y += ButtonHeight + Margin;
			}

			Height = y;
		}

		/// <summary>
		/// The text entered in a prompt, or null for a box without an entry.
		/// </summary>
		internal string EnteredText => _Entry?.Text;

		internal override void Initialize()
		{
			base.Initialize();
			CenterThisControlOnScreen();
			if (_Entry != null)
				UserInterface.KeyboardFocusControl = _Entry;
		}

		private void Choose(MsgboxBtnDef button)
		{
			Dispose();
			button.Action?.Invoke(this);
		}

		internal override void KeyboardReturn(int textID, string text)
		{
			if (_Buttons.Length > 0)
				Choose(_Buttons[0]);
		}

		internal override void Dispose()
		{
			bool wasOpen = !IsDisposed;
			base.Dispose();
			if (wasOpen)
				Msgbox.OnClosed(this);
		}
	}
}
