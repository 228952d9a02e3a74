/*
 * Callback shape for a buy reply: result code, a gold amount and the bought item's serial.
 */
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA
{
   	internal delegate void ItemBuyAckHandler(EItemBuySellAckCode ackCode, int gold, Serial boughtItemSerial);
}
