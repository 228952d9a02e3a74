/*
 * Reads the secret type, a ushort count, that many byte pairs and finally the caster serial.
 */
using System;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon
{
    public class SmsgDungeonShowSecrets : RecvPacket
    {
        internal readonly ushort Count;
        internal readonly ushort SecretType;
        internal readonly Tuple<byte, byte>[] Tiles;
        internal readonly Serial CasterSerial;

        internal SmsgDungeonShowSecrets(PacketReader reader)
        {
            // The type is read before the count even though the fields are declared in the
            // opposite order.
            SecretType = reader.ReadUShort();

            Count = reader.ReadUShort();

            Tiles = new Tuple<byte, byte>[Count];
            for (int i = 0; i < Count; ++i)
            {
                // C# evaluates arguments left to right, so the first byte read becomes Item1 and
                // the second becomes Item2.
                Tiles[i] = new Tuple<byte, byte>(reader.ReadByte(), reader.ReadByte());
            }

            CasterSerial = (Serial)reader.ReadInt();
        }
    }
}
