/*
 * Reads an int serial, a one-byte text color and an ASCII length-prefixed string, in that order.
 */
using BELRIRA.Core.Network.IO;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Core.Network.Packets;

namespace BELRIRA.Packets.Dungeon
{
    /// <summary>
    /// Dungeons sends battle text WHILE in a dungeon
    /// </summary>
    public class SmsgDungeonExploreFloatingText : RecvPacket
    {
        internal readonly Serial Serial;
        internal readonly EBattleTextColor TextType;
        internal readonly string Text;

        internal SmsgDungeonExploreFloatingText(PacketReader reader)
        {
            Serial = (Serial)reader.ReadInt();
            // The byte is cast directly, so values outside the enum's named members are kept
            // unchanged.
            TextType = (EBattleTextColor)reader.ReadByte();
            Text = reader.ReadAsciiPrefix();
        }
    }
}
