/*
 * Declares the callback signatures for automap data requests and replies and for showing loot.
 */
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA
{
	internal delegate void DungeonAutomapDataRequestHandler(int index);
	internal delegate void DungeonAutomapDataReceivedHandler(int index, int uncompressedLength, byte[] data);

	internal delegate void DungeonShowLootHandler(ELootType lootType);
}
