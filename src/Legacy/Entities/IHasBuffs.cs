/*
 * Lets a type expose its MobileBuffCollection of buffs.
 */
using BELRIRA.Legacy.Systems.Battle.Records;

namespace BELRIRA.Legacy.Entities
{
    internal interface IHasBuffs
    {
        MobileBuffCollection Buffs { get; }
    }
}
