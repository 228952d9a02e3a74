/*
 * Direction of a volume change: holding steady, rising or falling.
 */
namespace BELRIRA.Core.Audio
{
	internal enum VolumeState
	{
		Stationary = 0,
		Increasing = 1,
		Decreasing = 2
	}
}
