/*
 * Describes a mobile that carries a Serial and buffs through IEntity and IHasBuffs. It adds a name
 * that may stand for a counted, possibly plural group, an epithet, health and mana, and alive and
 * dead state. Count-taking helpers produce the name and plurality for a given count.
 */

namespace BELRIRA.Legacy.Entities
{
    internal interface IMobile : IEntity, IHasBuffs
    {
        bool IsMonster { get; }

        string Name { get; }
        string NamePossessive { get; }
        string NameWithSpecificCount(int count, bool showNumber);
        string NameWithAdditionalCount(int count);
        int Count { get; }

        string Epithet { get; }

        bool IsPlural { get; }

        bool IsPluralWithAdditionalCount(int count);

        int HealthCurrent { get; }
        int HealthMax { get; }
        int ManaCurrent { get; }
        int ManaMax { get; }

        bool IsAlive { get; }
        bool IsDead { get; }
    }
}
