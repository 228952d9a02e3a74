/*
 * Tracks one spell or skill entry by its index, its current level and the points added this
 * session.
 */
namespace BELRIRA.Legacy.Client.Modes.CharEdit.Data
{
	public class PointAllocation
	{
		#region Fields

		internal byte Index;
		internal byte Level;
		internal byte PtsAllocated;

		#endregion

		internal PointAllocation(byte index, byte level)
		{
			this.Index = index;
			this.Level = level;
			this.PtsAllocated = 0;
		}
	}
}
