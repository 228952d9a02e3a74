/*
 * Callback shape that delivers the serials held inside the item with the given serial.
 */
namespace BELRIRA
{
	internal delegate void ItemContentsAckHandler(Serial itemSerial, Serial[] contents);
}
