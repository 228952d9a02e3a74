/*
 * Reads an int serial and a ushort portrait kind, then the appearance fields for that kind. For
 * any other kind, Appearance is null and nothing more is read.
 */
using BELRIRA.Core.Network.IO;
using BELRIRA.Legacy.Client.Modes.Dungeon.Data;
using BELRIRA.Core;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Packets.Dungeon
{
    public class SmsgDungeonPortrait : RecvPacket
    {
        public readonly Serial Serial;
        internal readonly YsAppearanceData Appearance;

        internal SmsgDungeonPortrait(PacketReader reader)
        {
            Serial = (Serial)reader.ReadInt();

            EPortraitType portraitType = (EPortraitType)reader.ReadUShort();
            switch (portraitType)
            {
                case EPortraitType.Picture:
                    // Frame comes before texture on the wire, but the constructor takes texture
                    // first. The reads therefore go into locals and cannot simply be inlined in
                    // argument order.
                    ushort pictureFrame = reader.ReadUShort();
                    ushort pictureTexture = reader.ReadUShort();
                    Appearance = new YsAppearanceData(pictureTexture, pictureFrame);
                    break;
                case EPortraitType.RogueGallery:
                    // The gallery layout is gender and class bytes, then six face ushorts, then
                    // the icon ushort. The icon is read last but passed first to the constructor.
                    byte rogueGender = reader.ReadByte();
                    byte rogueClass = reader.ReadByte();
                    ushort rogueFace0 = reader.ReadUShort();
                    ushort rogueFace1 = reader.ReadUShort();
                    ushort rogueFace2 = reader.ReadUShort();
                    ushort rogueFace3 = reader.ReadUShort();
                    ushort rogueFace4 = reader.ReadUShort();
                    ushort rogueFace5 = reader.ReadUShort();
                    ushort rogueIconIndex = reader.ReadUShort();
                    Appearance = new YsAppearanceData(rogueIconIndex, rogueGender, rogueClass, rogueFace0, rogueFace1, rogueFace2, rogueFace3, rogueFace4, rogueFace5);
                    break;
                default:
                    Appearance = null;
                    break;
            }
        }
    }
}
