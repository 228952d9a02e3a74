namespace BELRIRA.Packets
{
    /// <summary>
    /// Received from the server to request displaying a context menu.
    /// </summary>
    public class SmsgShowContextMenu : BELRIRA.Core.Network.Packets.RecvPacket
    {
        internal readonly BELRIRA.Core.Data.ContextMenus.ContextMenu Menu;
        internal SmsgShowContextMenu(BELRIRA.Core.Network.IO.PacketReader reader)
        {
            Menu = new BELRIRA.Core.Data.ContextMenus.ContextMenu(reader);
        }
    }
}
