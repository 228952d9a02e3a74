/*
 * Reads the message type and the localized message index as 7-bit ints, then a 7-bit count and
 * that many ASCII-prefixed argument strings. A count of 0 gives an empty Args array.
 */
namespace BELRIRA.Packets
{
    internal class SmsgMessageLocalized : BELRIRA.Core.Network.Packets.RecvPacket
    {
        internal readonly BELRIRA.Legacy.Assets.Constants.EMessageType MsgType;
        internal readonly int Message;
        internal readonly string[] Args;
        internal SmsgMessageLocalized(BELRIRA.Core.Network.IO.PacketReader reader)
        {
            MsgType = (BELRIRA.Legacy.Assets.Constants.EMessageType)reader.Read7BitInt();
            Message = reader.Read7BitInt();
            int count = reader.Read7BitInt();
            global::System.Collections.Generic.List<string> args = new global::System.Collections.Generic.List<string>();
            for (int i = 0; i < count; i++)
            {
                args.Add(reader.ReadAsciiPrefix());
            }
            Args = args.ToArray();
        }
    }
}
