/*
 * Parses the character gallery list. It reads a game ID, then a slot count with one name per slot,
 * then a player count. Each player entry is either a MinusOne serial for an empty place, or a
 * serial, game type and serialization flags followed by that player's own data.
 */
using Serial = BELRIRA.Serial;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Utilities;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Entities.Yserbius;

namespace BELRIRA.Packets.Gallery
{
    public class SmsgGalleryListAck : RecvPacket
    {
        internal readonly int GameID;
        internal readonly int SlotCount;
        internal readonly string[] Names;
        internal readonly GenericPlayer[] Players;

        internal SmsgGalleryListAck(PacketReader reader)
        {
            GameID = reader.Read7BitInt();
            SlotCount = reader.Read7BitInt();

            Names = new string[SlotCount];
            for (int i = 0; i < SlotCount; i++)
                Names[i] = reader.ReadAsciiPrefix();

            int readCount = reader.Read7BitInt();
            // Players is allocated as YsPlayer[], so by array covariance every element stored in
            // it must be a YsPlayer, or the store throws.
            Players = new YsPlayer[readCount];
            for (int i = 0; i < Players.Length; i++)
            {
                Serial serial = (Serial)reader.ReadInt();

                // An empty entry ends at its serial, so the next entry begins right after it.
                if (serial == Serial.MinusOne)
                {
                    Players[i] = null;
                    continue;
                }

                ushort gameType = reader.ReadUShort();

                int unused_0 = 0;
                ECharacterSerialization serialization = (ECharacterSerialization)reader.ReadUShort();

                // The game type picks the player class by reflection, and the new player reads the
                // rest of its entry from the same reader.
                System.Type playerType = GameIDs.GetPlayerType(gameType);
                Players[i] = Reflections.Create<GenericPlayer>(playerType, serial);
                Players[i].Deserialize(reader, serialization, ref unused_0);
            }
        }
    }
}
