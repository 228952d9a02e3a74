/*
 * Tracks where one serial-identified entity is on the map, filled from three bytes read off an
 * IReader or copied from another instance.
 */
using BELRIRA.Assets.Maps;
using BELRIRA.Core.IO;

namespace BELRIRA.Legacy.Client.Modes.Dungeon.Data
{
    public class SerialWithPosition
    {
        internal Serial Serial;
        internal MapPoint Position;


        internal SerialWithPosition(Serial serial, IReader reader)
        {
            Serial = serial;

            Update(reader);
        }

        internal void Update(IReader reader)
        {
            // The read order is X byte, then Y byte, then a facing byte cast to EDirection4, and
            // the third coordinate is always 0; changing the order desynchronizes every later read
            // from the same reader.
            Position = new MapPoint(reader.ReadByte(), reader.ReadByte(), 0, (EDirection4)reader.ReadByte());
        }

        internal void Update(SerialWithPosition newMove)
        {
            Position = newMove.Position;
        }

        public override string ToString()
        {
            return string.Format("{0} @ {1}", Serial, Position);
        }
    }
}
