/*
 * Holds a serial's battle readiness; IsReady is true only when the byte is exactly 1, and
 * StateFlags stays raw.
 */
namespace BELRIRA.Legacy.Client.Modes.Dungeon.Data {
	internal struct BattleReadyData {
		internal readonly Serial Serial;
		internal readonly bool IsReady;
		internal readonly ushort StateFlags;

		internal BattleReadyData( Serial serial, byte isReady, ushort status ) {
			Serial = serial;
			IsReady = (isReady == 1);
			StateFlags = status;
		}
	}
}
