/*
 * Reads single-player and multiplayer eligibility flags. The time and update stamp follow only
 * when either flag is set; otherwise they stay at 0 seconds and DateTime.MinValue.
 */
using System;

namespace BELRIRA.Packets
{
    internal class SmsgSpeedRunData : BELRIRA.Core.Network.Packets.RecvPacket
    {
        internal readonly bool IsSpeedRunEligibleSP;
        internal readonly bool IsSpeedRunEligibleMP;
        internal readonly float SpeedRunTimeSeconds;
        internal readonly DateTime SpeedRunUpdateTimeUtc = DateTime.MinValue;
        internal SmsgSpeedRunData(BELRIRA.Core.Network.IO.PacketReader reader)
        {
            IsSpeedRunEligibleSP = reader.ReadBool();
            IsSpeedRunEligibleMP = reader.ReadBool();
            if (IsSpeedRunEligibleSP || IsSpeedRunEligibleMP)
            {
                SpeedRunTimeSeconds = BELRIRA.Core.Extensions.FloatEx.ConvertToFloat(reader.ReadUInt());
                // The stamp is a long decoded with DateTime.FromBinary, which also restores its
                // DateTimeKind.
                SpeedRunUpdateTimeUtc = DateTime.FromBinary(reader.ReadLong());
            }
        }
    }
}
