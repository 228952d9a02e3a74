/*
 * Callback signature that receives the menu, its identifier, a serial and an index.
 */
namespace BELRIRA.Legacy.Client.UI.Windows
{
    internal delegate void ContextMenuClickHandler(UiWindowToolTipContextMenu menu, int menuIdentifier, Serial serial, int index);
}
