/*
 * Callback shape for a dungeon move, carrying a serial together with its new position.
 */
using BELRIRA.Legacy.Client.Modes.Dungeon.Data;

namespace BELRIRA
{
	internal delegate void ReceiveDungeonMoveHandler(SerialWithPosition move);
}
