/*
 * Byte result of a buy or sell: 0 is OK and the others are failures.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	public enum EItemBuySellAckCode : byte
	{
		OK = 0x00,
		FailError = 0x01,
		FailCouldNotAfford = 0x02,
		FailInventoryFull = 0x03
	}
}
