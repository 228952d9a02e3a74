/*
 * Tags each quest reward by how it is granted. Items that share a Group value form one set from
 * which a single item is picked.
 */
namespace BELRIRA.Legacy.Systems.Questing
{
    /// <summary>
    /// For example, two Group1 items, three Group2 items and some Always items give every Always
    /// item plus exactly two chosen items.
    /// </summary>
    internal enum EQuestRewardChoice
    {
        /// <summary>
        /// Always given as part of quest progression reward
        /// </summary>
        Always,
        /// <summary>
        /// In number choices found, exactly one from Group1 will be given
        /// </summary>
        Group1,
        /// <summary>
        /// In number choices found, exactly one from Group2 will be given
        /// </summary>
        Group2,
        /// <summary>
        /// In number choices found, exactly one from Group3 will be given
        /// </summary>
        Group3
    }
}
