/*
 * Access ranks with gaps between values, so they order by magnitude, e.g. level >= Counselor.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	public enum EAccessLevel
	{
		Player = 0,
		PlayerWithDevServerAccess = 5,
		Counselor = 10,
		SeniorCounselor = 15,
		Representative = 20,
		Developer = 100
	}
}
