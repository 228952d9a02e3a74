/*
 * Item record type that takes all of its row-reading behaviour from QuarizaItemInfo.
 */
namespace BELRIRA.Legacy.Assets.Items
{
    using BELRIRA.Core.IO;

    internal class TwItemInfo : QuarizaItemInfo
    {
        /// <summary>
        /// Passes index and csv straight to the base constructor and adds no reading of its own.
        /// </summary>
        public TwItemInfo(int index, CsvReaderEx csv) : base(index, csv)
        {
        }
    }
}
