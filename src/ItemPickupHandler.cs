/*
 * Callback shape for a pickup request, carrying only the serial of the item.
 */
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA
{
	internal delegate void ItemPickUpHandler(Serial itemSerial);
}
