using BELRIRA.Blobs.Maps;
using BELRIRA.Client.Modes.Dungeon;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.Audio;
using BELRIRA.Legacy.Client.Modes.Dungeon.Actions;
using BELRIRA.Legacy.Client.UI.Dialogs.Controls;
using BELRIRA.Legacy.Entities.Relics;
using BELRIRA.Legacy.Entities.Twinion;
using BELRIRA.Legacy.Entities.Yserbius;
using BELRIRA.Legacy.Items;
using BELRIRA.Legacy.Items.Cawdor;
using BELRIRA.Legacy.Items.Pickers;
using BELRIRA.Legacy.Items.Provider;
using BELRIRA.Legacy.Items.Yserbius;
using BELRIRA.Legacy.Leaders;
using BELRIRA.Legacy.Maps.Cawdor.Relics;
using BELRIRA.Legacy.Maps.Twinion.Relics;
using BELRIRA.Legacy.Maps.Yserbius.Encounters;
using BELRIRA.Legacy.Maps.Yserbius.ModeCycles;
using BELRIRA.Legacy.Maps.Yserbius.Traps;
using BELRIRA.Legacy.Strings;

namespace BELRIRA.Packets.Dungeon
{
    public class SmsgDungeonDeath : RecvPacket
    {
        internal SmsgDungeonDeath(PacketReader reader)
        {
        }
    }
}
