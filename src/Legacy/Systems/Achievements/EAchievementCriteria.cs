/*
 * Chooses the scope that achievement progress is tracked under: the selected character's data or
 * the whole account.
 */
namespace BELRIRA.Legacy.Systems.Achievements
{
    internal enum EAchievementCriteria
    {
        /// <summary>
        /// per the player-selected character; shared among all of their character
        /// data until a different character is selected for refreshing progress
        /// </summary>
        PerPlayer,
        /// <summary>
        /// per account/player - irrespective of currently selected character
        /// </summary>
        PerAccount
    }
}
