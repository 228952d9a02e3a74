/*
 * Supplies the minimap with the current automap data and the positioned serials of clients on the
 * map.
 */
using BELRIRA.Legacy.Client.Modes.Dungeon.Data;

using System.Collections.Generic;

namespace BELRIRA.Legacy.Client.Modes.Dungeon
{
    interface IHasDataForMiniMap
    {
        AutomapData CurrentAutomapData { get; }
        List<SerialWithPosition> ClientsOnMap { get; }
    }
}
