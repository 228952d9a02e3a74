/*
 * Contract for asking whether a hardware random number source is available.
 */
namespace BELRIRA.Core.Utilities
{
	public interface IHardwareRNG
	{
		bool IsSupported();
	}
}
