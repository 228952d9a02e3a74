
/*
 * Bundles everything about one quest in a value type with readonly fields: its group, level,
 * prerequisites, requirements, rewards and dialogue prompts.
 */
namespace BELRIRA.Legacy.Systems.Questing
{
    internal struct QuestDefinition
    {
        internal readonly int ID;
        internal readonly string Group;
        internal readonly string Name;
        internal readonly int Level;
        internal readonly int SuggestedPartySize;
        internal readonly QuestPrequisite[] Prequisites;
        internal readonly QuestRequirement[] Requirements;
        internal readonly AQuestReward[] Rewards;
        internal readonly int RewardExperience;
        internal readonly int RewardMoney;
        internal readonly string Description;
        internal readonly string IncompletePrompt;
        internal readonly string CompletePrompt;
        internal readonly bool IsAutoComplete;

        /// <summary>
        /// Arguments are stored by position, with several ints and strings in a row, so swapping
        /// two of them still compiles. Arrays are kept by reference, so their contents can still be
        /// changed through the caller's references even though the fields are readonly.
        /// </summary>
        internal QuestDefinition(int id, string group, string name,
            int level, int partySize,
            QuestPrequisite[] preqs, QuestRequirement[] reqs, AQuestReward[] rewards,
            int rewardExp, int rewardMoney,
            string description, string promptInc, string promptCom, bool isAutoComplete)
        {
            ID = id;
            Group = group;
            Name = name;
            Level = level;
            SuggestedPartySize = partySize;
            Prequisites = preqs;
            Requirements = reqs;
            Rewards = rewards;
            RewardExperience = rewardExp;
            RewardMoney = rewardMoney;
            Description = description;
            IncompletePrompt = promptInc;
            CompletePrompt = promptCom;
            IsAutoComplete = isAutoComplete;
        }
    }
}
