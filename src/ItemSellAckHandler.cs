/*
 * Callback shape for a sell reply: result code, a gold amount and the sold item's serial.
 */
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA
{
	internal delegate void ItemSellAckHandler(EItemBuySellAckCode ackCode, int gold, Serial itemSoldSerial);
}
