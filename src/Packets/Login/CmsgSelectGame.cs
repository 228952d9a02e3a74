/*
 * Builds an outgoing message whose only payload is the game ID, narrowed to ushort.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Login
{
    internal class CmsgSelectGame : SendPacket
    {
        internal CmsgSelectGame(int gameID) : base(17)
        {
            _Stream.Write((ushort)gameID);
        }
    }
}
