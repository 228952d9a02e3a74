/*
 * Reads the enabled mask and then the blocked mask as two 7-bit ints. LegacyFeatures.Serialize
 * writes only the enabled mask, but this packet carries both.
 */
using BELRIRA.Core;
using BELRIRA.Core.Network.IO;
using BELRIRA.Legacy;
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Account
{
    internal class SmsgFeaturesEnabled : RecvPacket
    {
        public readonly int EnabledValue;
        public readonly int BlockedValue;

        internal SmsgFeaturesEnabled(PacketReader reader)
        {
            EnabledValue = reader.Read7BitInt();
            BlockedValue = reader.Read7BitInt();
        }
    }
}
