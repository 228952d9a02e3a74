/*
 * Callback shape for a drop reply: the target serial and the pickup response code.
 */
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA
{
	internal delegate void ItemDropAckHandler(Serial target, EItemPickupResponse response);
}
