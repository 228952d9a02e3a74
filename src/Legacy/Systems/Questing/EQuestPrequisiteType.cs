/*
 * Condition kinds a quest prerequisite can test: progression flags, held items and completed
 * quests.
 */
namespace BELRIRA.Legacy.Systems.Questing
{
    internal enum EQuestPrequisiteType
    {
        ProgressionFlagIs,
        ProgressionFlagIsNot,
        ItemInInventory,
        ItemInInventoryNot,

        QuestIsComplete
    }
}
