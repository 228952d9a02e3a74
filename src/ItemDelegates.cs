/*
 * Declares a callback that gets a container serial, an item serial, an added flag and a new slot.
 */
namespace BELRIRA
{
	internal delegate void ContentsChangedHandler(Serial containingSerial, Serial itemSerial, bool wasAdded, int newSlot);
}
