/*
 * Chooses how an achievement's progress values are stored and how they advance.
 */
namespace BELRIRA.Legacy.Systems.Achievements
{
    /// <summary>
    /// Under AsBitfield each variable is one bit. Completing V0 and V2 sets bits 0 and 2, giving
    /// the int 0b101 (5), and one 32-bit int holds V0..V31.
    /// </summary>
    internal enum EAchievementVarType
    {
        /// <summary>
        /// a finite amount of variables enurmerated into V0..nV as a 1 or 0 in int bitfields
        /// </summary>
        AsBitfield,
        /// <summary>
        /// one (1) variable which is an integer accumulated additively
        /// </summary>
        AsIntAccumulating,
        /// <summary>
        /// one (1) variable which can only be incremented from the prior value
        /// used as completion of the variable is when step is maximum value,
        ///  and will progress when advancing, but not additive otherwise
        /// </summary>
        AsIntMaximumValue,
    }
}
