/*
 * Disconnect reason codes grouped by range: 0x0000 for server and protocol causes, 0x1000 for
 * actions taken against the client, 0x7000 for client-side endings.
 */
namespace BELRIRA.Core.Network
{
	internal enum DisconnectReason
	{
		//protocol
		ServerShuttingDown = 0x0000,
		ServerError = 0x0001,
		ProtocolError = 0x0002,
		BattleNoAck = 0x0003,
		BattleTooLongAction = 0x0004,
		BattleTooLongRound = 0x0005,
		DataError = 0x0006,
		ServerLockdown = 0x0007,

		ClientKicked = 0x1000,
		ClientBanned = 0x1001,
		MultipleLogin = 0x1002,

		ClientDisconnectOK = 0x7000,
		ClientDisconnectSilent = 0x7001,
		ConnectionBroken = 0x7002
	}
}
