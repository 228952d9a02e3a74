/*
 * Pairs a message box button's label with the action it triggers.
 */
namespace BELRIRA.Core.UI.Controls
{
    internal class MsgboxBtnDef
    {
        public readonly string Name;
        public readonly MsgboxAction Action;
        public MsgboxBtnDef(string name, MsgboxAction action = null)
        {
            Name = name;
            Action = action;
        }
    }
}
