/*
 * Declares the callback signatures for battle end, ready, round and state events and for
 * achievement updates.
 */
using System.Collections.Generic;
using BELRIRA.Core.Network.IO;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.Modes.Dungeon.Data;
using BELRIRA.Legacy.Entities;
using BELRIRA.Legacy.Systems.Achievements;

namespace BELRIRA
{
	internal delegate void BattleEndHandler(EBattleEndType endType, bool challengeWin);
	internal delegate void BattleReadyHandler(bool fleeAllowed, BattleReadyData[] players);
	/// <summary>
	/// The handler gets the packet reader itself and reads the round data from it.
	/// </summary>
	internal delegate void BattleRoundHandler(PacketReader reader);
	internal delegate void BattleStateHandler(bool isChampionBattle, BattleStateDataPlayer[] players, GenericMonster[] enemies);
	internal delegate void AchievementUpdateHandler(bool isCompleteList, bool isAccountData, List<AchievementStatus> statusList);
}
