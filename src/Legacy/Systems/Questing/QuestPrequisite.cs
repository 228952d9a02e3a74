/*
 * Pairs a prerequisite kind with a value; the constructor always sets the kind to QuestIsComplete.
 */
namespace BELRIRA.Legacy.Systems.Questing
{
    internal struct QuestPrequisite
    {
        internal EQuestPrequisiteType PreqType;
        internal int Value;

        internal QuestPrequisite(int value)
        {
            PreqType = EQuestPrequisiteType.QuestIsComplete;
            Value = value;
        }
    }
}
