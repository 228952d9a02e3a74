/*
 * Callback shape for dropping onto a target serial at a byte-sized slot index.
 */
namespace BELRIRA
{
	internal delegate void ItemDropHandler(Serial target, byte slot);
}
