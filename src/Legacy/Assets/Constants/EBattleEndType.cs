/*
 * Byte codes for how a battle ended. 0x0A and 0x0B mark which team won a challenge.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	/// <summary>
	/// Reasons values for end of battle
	/// </summary>
	public enum EBattleEndType : byte
	{
		Win = 0,
		Lose = 1,
		Flee = 2,
		ChallengeWinTeam0 = 0x0A,
		ChallengeWinTeam1 = 0x0B,

		InProgress = 100, // client only
		Error = 101 // client only
	}
}
