/*
 * Emoticon glyphs, which the client's fonts keep above ASCII, from 128 on: four open-eyes faces,
 * then four drawn thick. Chat lets through the characters from the first to the last of them.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	internal enum EONEmojicons
	{
		Eyes_Open_1 = 128,
		Eyes_Open_Thick_4 = 135
	}
}
