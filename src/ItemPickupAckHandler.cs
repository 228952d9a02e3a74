/*
 * Callback shape for a pickup reply: item serial, response code and an amount.
 */
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA
{
	internal delegate void ItemPickUpAckHandler(Serial itemSerial, EItemPickupResponse response, int amount);
}
