/*
 * Callback shape for using something, identified only by the target serial.
 */
namespace BELRIRA
{
	internal delegate void ItemUseHandler(Serial target);
}
