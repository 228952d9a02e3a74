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
                    ushort pictureFrame = reader.ReadUShort();
                    ushort pictureTexture = reader.ReadUShort();
                    Appearance = new YsAppearanceData(pictureTexture, pictureFrame);
                    break;
                case EPortraitType.RogueGallery:
                    byte galleryVisor = reader.ReadByte();
                    byte heads = reader.ReadByte();
                    ushort menAndWomenTexture = reader.ReadUShort();
                    ushort leggingsTexture = reader.ReadUShort();
                    ushort bootsTexture = reader.ReadUShort();
                    ushort shieldTexture = reader.ReadUShort();
                    ushort clothingTexture = reader.ReadUShort();
                    ushort capeTexture = reader.ReadUShort();
                    ushort hairTexture = reader.ReadUShort();
                    Appearance = new YsAppearanceData(hairTexture, galleryVisor, heads, menAndWomenTexture, leggingsTexture, bootsTexture, shieldTexture, clothingTexture, capeTexture);
                    break;
                default:
                    Appearance = null;
                    break;
            }
        }
    }
}
