/*
 * Callback shape receiving a whole SmsgDungeonMap packet for the dungeon being entered.
 */
using BELRIRA.Packets.Dungeon;

namespace BELRIRA
{
	internal delegate void ReceiveDungeonMapHandler(SmsgDungeonMap p);
}
