/*
 * Lets a type expose its MobileBuffCollection of buffs.
 */

namespace BELRIRA.Legacy.Entities
{
    internal interface IHasBuffs
    {
        MobileBuffCollection Buffs { get; }
    }
}
