/*
 * Parses an incoming account-data packet in a fixed order: two encrypted strings, two bools, three
 * 7-bit ints for days, hours and minutes, then an ASCII length-prefixed string. The encrypted
 * strings are decoded by the Encryption object of the ClientPacketHandlers service fetched from
 * CoreBusServices.
 */
using BELRIRA.Core;
using BELRIRA.Core.Network.IO;
using BELRIRA.Legacy.Client;
using BELRIRA.Core.Network.Packets;
using System.Text;

namespace BELRIRA.Packets.Account
{
    public class SmsgAccountDataResponse : RecvPacket
    {
        public readonly string AccountName;
        public readonly string Email;
        public readonly bool OptInNewsletter;
        public readonly bool OptInTesting;
        public readonly int TimePlayedDays;
        public readonly int TimePlayedHours;
        public readonly int TimePlayedMinutes;
        public readonly string SpeedRunName;

        internal SmsgAccountDataResponse(PacketReader reader)
        {
            ClientPacketHandlers handlers = CoreBusServices.Get<ClientPacketHandlers>(true);

            // Both strings go through the handlers' decryptor, in this order, before any of the
            // plain fields are read.
            AccountName = handlers?.Encryption.DecryptString(reader);
            Email = handlers?.Encryption.DecryptString(reader);
            OptInNewsletter = reader.ReadBool();
            OptInTesting = reader.ReadBool();
            TimePlayedDays = reader.Read7BitInt();
            TimePlayedHours = reader.Read7BitInt();
            TimePlayedMinutes = reader.Read7BitInt();
            SpeedRunName = reader.ReadAsciiPrefix();
        }

        internal string TimePlayedString
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Days are added only when above zero, while hours and minutes are always added.
                // For 0 days, 3 hours and 5 minutes, only texts 194 and 195 are appended.
                if (TimePlayedDays > 0)
                    sb.Append(AutoLocalizeNumbers.Localize(193, TimePlayedDays));
                sb.Append(AutoLocalizeNumbers.Localize(194, TimePlayedHours));
                sb.Append(AutoLocalizeNumbers.Localize(195, TimePlayedMinutes));
                return sb.ToString();
            }
        }
    }
}
