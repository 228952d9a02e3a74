/*
 * Holds one treasure table: its index and every ushort value in the current CSV row.
 */
using System;
using BELRIRA.Core;
using BELRIRA.Core.IO;

namespace BELRIRA.Legacy.Assets.Items
{
    public class QuarizaTreasureTable
    {
        internal readonly int      Index;
        internal readonly ushort[] Table;

        internal QuarizaTreasureTable(int index, CsvReaderEx csv)
		{
            Index = index;
            Table = csv.GetUshorts();
        }
    }
}
