/*
 * Sends a file name and a text body as two ASCII-prefixed strings, file name first.
 */
namespace BELRIRA.Packets
{
    internal class CmsgClientStackTrace : BELRIRA.Core.Network.Packets.SendPacket
    {
        internal CmsgClientStackTrace(string filename, string text)
            : base((byte)BELRIRA.Core.Network.EOutgoingMessageType.ClientStackTrace)
        {
            _Stream.WriteAsciiPrefix(filename);
            _Stream.WriteAsciiPrefix(text);
        }
    }
}
