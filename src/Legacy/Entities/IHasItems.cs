/*
 * Contract for holders of items in numbered slots. Callers fetch an item by slot, find the slot of
 * a serial, or enumerate all items with an includeThis option that defaults to false. Generic
 * overloads return the result typed as a GenericItem subtype.
 */
using System.Collections.Generic;

namespace BELRIRA.Legacy.Entities
{
    internal interface IHasItems
    {
        Serial Serial { get; }
        GenericItem GetItem(int slot);
        T GetItem<T>(int slot) where T : GenericItem;
        int GetItemSlotIndex(Serial serial);
        IEnumerable<GenericItem> GetItemsAll(bool includeThis = false);
        IEnumerable<T> GetItemsAll<T>(bool includeThis = false) where T : GenericItem;
    }
}
