/*
 * Message box callback shapes: an action that receives the box itself, and an OK handler that
 * receives the prompt and the entered text.
 */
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
}
