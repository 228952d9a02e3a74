/*
 * Opens message boxes (AMsgbox) on the UserInterface and keeps the list of open ones. Show with a
 * message alone gives the box an OK button; with button definitions, exactly those buttons, so an
 * empty list makes a box that only code can close. ShowPrompt asks for a line of text. Each time a
 * box opens or closes, EventSink.InvokeMsgBoxDisplay reports how many are open.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BELRIRA.Assets;
using BELRIRA.Core.Data;
using BELRIRA.Legacy.Assets.Localization;

namespace BELRIRA.Core.UI.Controls
{
	internal static class Msgbox
	{
		private static readonly List<AMsgbox> _Open = new List<AMsgbox>();

		internal static AMsgbox Show(string message)
		{
			return Show(message, new MsgboxBtnDef(AutoLocalizeNumbers.Localize(LocIdx.OK)));
		}

		internal static AMsgbox Show(string message, params MsgboxBtnDef[] buttons)
		{
			return Open(new AMsgbox(message, buttons));
		}

		/// <summary>
		/// OK hands the prompt and the entered text to onOK; Cancel calls onCancel with the box.
		/// </summary>
		internal static AMsgbox ShowPrompt(PromptString prompt, UiMsgboxPromptOkHandler onOK, MsgboxAction onCancel)
		{
			var entry = new TextEntryMoveableCarat(200, 14, Color.Black, prompt.PromptIdentifier, prompt.MaxLength, prompt.DefaultValue)
			{
				HueFill = Color.White,
				HueEdge = Colors.EdgeBlack,
			};
			return Open(new AMsgbox(prompt.Caption, new[]
			{
				new MsgboxBtnDef(AutoLocalizeNumbers.Localize(LocIdx.OK), box => onOK?.Invoke(prompt, box.EnteredText)),
				new MsgboxBtnDef(AutoLocalizeNumbers.Localize(LocIdx.Cancel), onCancel),
			}, entry));
		}

		/// <summary>
		/// Closes every open box without calling any button's action.
		/// </summary>
		internal static void CloseAll()
		{
			AMsgbox[] open;
			lock (_Open) open = _Open.ToArray();
			foreach (AMsgbox box in open)
				box.Dispose();
		}

		private static AMsgbox Open(AMsgbox box)
		{
			CoreBusServices.Get<UserInterface>().ChildAdd(box);
			int count;
			lock (_Open)
			{
				_Open.Add(box);
				count = _Open.Count;
			}
			EventSink.InvokeMsgBoxDisplay(count);
			return box;
		}

		internal static void OnClosed(AMsgbox box)
		{
			int count;
			lock (_Open)
			{
				if (!_Open.Remove(box)) return;
				count = _Open.Count;
			}
			EventSink.InvokeMsgBoxDisplay(count);
		}
	}
}
