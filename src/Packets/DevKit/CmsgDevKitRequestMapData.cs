/*
 * Both outgoing packets use id 496 and are told apart by a leading 7-bit selector. Selector 1 is
 * followed by an ASCII length-prefixed path; selector 0 has nothing after it.
 */
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.DevKit
{
    internal class CmsgDevKitRequestMapData : SendPacket
    {
        internal CmsgDevKitRequestMapData(string path)
            : base(496)
        {
            _Stream.Write7BitInt(1);
            _Stream.WriteAsciiPrefix(path);
        }
    }

    internal class CmsgDevKitEnumMapsRequest : SendPacket
    {
        internal CmsgDevKitEnumMapsRequest()
            : base(496)
        {
            _Stream.Write7BitInt(0);
        }
    }
}
