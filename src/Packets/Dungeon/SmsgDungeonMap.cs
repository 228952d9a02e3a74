using BELRIRA.Core.Network.IO;
using BELRIRA.Blobs.Maps;
using BELRIRA.Assets.Maps;
using BELRIRA.Client.Modes.Dungeon;
using BELRIRA.Client.Modes.Dungeon.Maps;
using BELRIRA.Core;
using BELRIRA.Core.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Client.UI.Dialogs.States;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Maps;
using BELRIRA.Legacy.Maps.Twinion;
using BELRIRA.Legacy.Maps.Yserbius;
using BELRIRA.Legacy.Maps.Yserbius.Encounters;
using BELRIRA.Legacy.Net.Packets;
using BELRIRA.Legacy.Scripting.Maps;
using BELRIRA.Legacy.Settings;
using BELRIRA.Legacy.Skills;

namespace BELRIRA.Packets.Dungeon
{
    public class SmsgDungeonMap : RecvPacket
    {
        internal readonly int MapIndex;
        internal readonly int Width, Height;
        internal readonly byte[] CompressedMapGeometry;
        internal readonly IReader Reader;

        internal SmsgDungeonMap(PacketReader reader)
        {
            MapIndex = reader.Read7BitInt();
            Width = reader.Read7BitInt();
            Height = reader.Read7BitInt();
            int count = reader.Read7BitInt();
            CompressedMapGeometry = reader.ReadBytes(count);
            Reader = reader;
        }
    }
}
