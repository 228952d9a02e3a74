/*
 * Contract for a random source: bounded integers, booleans, doubles and filling a byte buffer.
 */
namespace BELRIRA.Core.Utilities
{
	public interface IRandomImpl
	{
		int Next(int max);
		bool NextBool();
		void NextBytes(byte[] b);
		double NextDouble();
	}
}
