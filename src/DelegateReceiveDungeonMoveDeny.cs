/*
 * Callback shape for a refused dungeon move, carrying a ushort reason code.
 */
namespace BELRIRA
{
	internal delegate void ReceiveDungeonMoveDenyHandler(ushort denyReason);
}
