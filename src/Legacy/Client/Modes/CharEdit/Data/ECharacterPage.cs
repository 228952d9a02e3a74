/*
 * Lists the character-edit pages in their declared order.
 */
namespace BELRIRA.Legacy.Client.Modes.CharEdit.Data
{
    internal enum ECharacterPage
    {
        Identity,
        Stats,
        Appearance,
        Spells,
        Skills,
        ItemsBuy,
        ItemsSell,
        ItemsBank,

        /// <summary>
        /// These aliases reuse existing values: MaxGallery equals Skills (4) and MaxKeep equals
        /// ItemsBank (7).
        /// </summary>
        MaxGallery = Skills,
        MaxKeep = ItemsBank
    }
}
