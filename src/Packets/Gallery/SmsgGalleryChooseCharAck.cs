/*
 * Parses the reply to choosing a character. It reads, in order, the Serial, a ushort game ID
 * widened to int, the account seconds, the login time and the game time.
 */
using System;
using Serial = BELRIRA.Serial;
using BELRIRA.Core.Extensions;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;

namespace BELRIRA.Packets.Gallery
{
    public class SmsgGalleryChooseCharAck : RecvPacket
    {
        internal readonly Serial Serial;
        internal readonly int GameID;
        internal readonly int AccountTimeSeconds;
        internal readonly DateTime LoginTimeUtc;
        internal readonly float GameTimeSeconds;

        internal SmsgGalleryChooseCharAck(PacketReader reader)
        {
            this.Serial = (Serial)reader.ReadInt();
            GameID = reader.ReadUShort();
            AccountTimeSeconds = reader.ReadInt();
            // DateTime.FromBinary decodes the long and restores the Kind bits along with the
            // ticks.
            LoginTimeUtc = DateTime.FromBinary(reader.ReadLong());
            GameTimeSeconds = reader.ReadUInt().ConvertToFloat();
        }
    }
}
