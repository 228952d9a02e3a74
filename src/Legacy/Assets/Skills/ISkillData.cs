/*
 * Describes a skill or spell. Use type, target type and usability are queried per zero-based
 * level, alongside the per-level LevelData array.
 */
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Legacy.Assets.Skills
{
    public interface ISkillData
    {
        string Name { get; }
        int Index { get; }
        bool IsSpell { get; }

        ETypeOfUse UseType(int levelZeroIndexed);
        ETypeOfTarget TargetType(int levelZeroIndexed);

        bool CanUse(bool inCombat, int levelZeroIndexed);

        ASkillLevel[] LevelData { get; }
    }
}
