/*
 * Declares a read-only view of an item: name, quality, sound, icon, stack and charge counts, stat
 * modifiers, use rules, prices and extended bonuses, all as getters, plus one CanUse query that
 * takes a player and a checkPlayerDead flag. Code written against it can read an item but cannot
 * change it through this view.
 */
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Entities;

namespace BELRIRA.Legacy.Assets.Items
{
	/// <summary>
	/// Has no access modifier, so only its own assembly can implement or reference it.
	/// </summary>
	interface IYsItemTooltipInfo
	{
		string Name { get; }
		EItemQuality Quality { get; }
		/// <summary>
		/// Typed as ELegacySound from the Constants namespace, where None = 0.
		/// </summary>
		ELegacySound SoundOnUse { get; }
		int IconFile { get; }
		int IconIndex { get; }
		int ItemType { get; }
		int Charges { get; }
		int MaxCharges { get; }
		int StackCurrent { get; }
		int StackMax { get; }
		int ClassesAllowed { get; }
		int ProtectionFlags { get; }

		#region Stats
		int StrengthMod { get; }
		int DexterityMod { get; }
		int DefenseMod { get; }
		int AgilityMod { get; }
		int InitiativeMod { get; }
		int PhysicalArmor { get; }
		int MagicalArmor { get; }
		#endregion
		#region Uses
		int UseSpellIndex { get; }
		int UseSpellLevel { get; }
		int UseSkillIndex { get; }
		int UseSkillLevel { get; }
		bool CanTrade { get; }
		int InfoMsgIndex { get; }
		int BuyAt { get; }
		int SellAt { get; }
		int Palette { get; }
		bool CanUseWhenDead { get; }
		string AlternateUseText { get; }
		bool CanBuy { get; }
		bool CanSell { get; }

		/// <summary>
		/// The only member that takes arguments; unlike the CanUseWhenDead getter, its answer can
		/// depend on the given player and the checkPlayerDead flag.
		/// </summary>
		EItemUseResponse CanUse(GenericPlayer player, bool checkPlayerDead);
		#endregion
		#region Extended Stats
		int CharLevelRequirement { get; }
		int HealthMaxMod { get; }
		int ManaMaxMod { get; }
		int HealingPowerMod { get; }
		int ThreatMod { get; }

		int PhysicalDmgResistMod { get; }
		int MagicalDmgResistMod { get; }

		int MagicalDmgMod { get; }

		int PhysicalDmgMod { get; }
		int PhysicalDmgMinMod { get; }
		int PhysicalDmgMaxMod { get; }
		int PhysicalDmgVsBeastMod { get; }
		int PhysicalDmgVsUndeadMod { get; }

		int HealthRegenMod { get; }
		int ManaRegenMod { get; }
		int ManaPerKillMod { get; }
		int MagicFind { get; }
		#endregion
	}
}
