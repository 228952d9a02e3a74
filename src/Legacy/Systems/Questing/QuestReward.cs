/*
 * Defines quest rewards. The base class supplies defaults: visible, no icon, a placeholder text
 * key, the Always choice group and no free slot needed. QuestRewardItem replaces the icon, text
 * and choice group with constructor values and always needs a free item slot.
 */
using BELRIRA.Legacy.Assets.Icons;
using BELRIRA.Legacy.Entities;

namespace BELRIRA.Legacy.Systems.Questing
{
    internal abstract class AQuestReward
    {
        /// <summary>
        /// Each concrete reward decides how it is handed to the player.
        /// </summary>
        internal abstract void Give(GenericPlayer player);
        internal virtual bool IsVisible { get { return true; } }
        /// <summary>
        /// Icon for questing journal
        /// </summary>
        internal virtual MedievaIconRef Icon { get { return MedievaIconRef.Null; } }
        /// <summary>
        /// Name for the icon requirement
        /// </summary>
        internal virtual string RewardString { get { return "QuestReq.NoProgressString"; } }
        internal virtual EQuestRewardChoice ChoiceGroup{ get { return EQuestRewardChoice.Always; } }
        internal virtual bool RequiresFreeItemSlot { get { return false; } }

    }

    internal class QuestRewardItem : AQuestReward
    {
        private readonly MedievaIconRef _Icon;
        private readonly string _RewardString;
        private readonly EQuestRewardChoice _ChoiceGroup;
        internal override MedievaIconRef Icon { get { return _Icon; } }
        internal override string RewardString { get { return _RewardString; } }
        internal override EQuestRewardChoice ChoiceGroup { get { return _ChoiceGroup; } }
        internal override bool RequiresFreeItemSlot { get { return true; } }

        /// <summary>
        /// The icon name is wrapped in a MedievaIconRef once here, and the Icon property returns
        /// that same instance.
        /// </summary>
        internal QuestRewardItem(string rewardString, string icon, EQuestRewardChoice choiceGroup)
        {
            this._RewardString = rewardString;
            this._Icon = new MedievaIconRef(icon);
            this._ChoiceGroup = choiceGroup;
        }

        internal override void Give(GenericPlayer player)
        {
        }
    }
}
