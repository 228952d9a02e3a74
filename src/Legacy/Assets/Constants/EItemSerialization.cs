/*
 * Which view of an item to serialize: the save file, or static, dynamic or complete data for the
 * player.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	internal enum EItemSerialization
	{
		ToServerSaveFile,
		ToPlayerStatic,
		ToPlayerDynamic,
		ToPlayerComplete
	}
}
