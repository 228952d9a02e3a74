/*
 * Parses the login reply. It reads a short response code, then the enabled and blocked feature
 * values as 7-bit ints, then the access level, in that order.
 */
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Packets.Login
{
    public class SmsgLoginAck : RecvPacket
    {
        internal readonly ELoginAttemptResponseCodes ResponseCode;
        /// <summary>
        /// Both feature values are kept as raw ints; no bits are split out here.
        /// </summary>
        internal readonly int EnabledFeatures;
        internal readonly int BlockedFeatures;
        internal readonly EAccessLevel AccessLevel;

        internal SmsgLoginAck(PacketReader reader)
        {
            ResponseCode = (ELoginAttemptResponseCodes)reader.ReadShort();
            EnabledFeatures = reader.Read7BitInt();
            BlockedFeatures = reader.Read7BitInt();
            AccessLevel = (EAccessLevel)reader.Read7BitInt();
        }
    }
}
