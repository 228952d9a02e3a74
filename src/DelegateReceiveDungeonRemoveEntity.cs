/*
 * Callback shape telling the dungeon view to drop the entity with this serial.
 */
namespace BELRIRA
{
	internal delegate void ReceiveDungeonRemoveEntity(Serial serial);
}
