/*
 * Builds the login message. It writes flags, screen size and scale, and the local base UTC offset,
 * then the account name, password and date of birth, each encrypted through the given instance, in
 * that order.
 */
using System;
using BELRIRA.Assets;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Utilities;

namespace BELRIRA.Packets.Login
{
    public class CmsgLogin : SendPacket
    {
        internal CmsgLogin(EncryptionInstance encryption
                          ,string accountNamePlainText, string passwordPlainText
                          ,ushort width, ushort height, float scale
                          ,bool isCreateAccount, DateTime dob)
        : base(4)
        {
            int flags = 0;
            if (isCreateAccount)
            {
                // Bit 0 marks account creation; no other flag bit is set here.
                flags |= 1;
            }
            _Stream.Write(flags);

            _Stream.Write(width);
            _Stream.Write(height);
            // The float goes out as the four bytes BitConverter returns, in the machine's byte
            // order.
            _Stream.Write(BitConverter.GetBytes(scale));

            // BaseUtcOffset ignores daylight saving, and its hours and minutes share one sign, so
            // UTC-05:30 sends -5 then -30.
            _Stream.Write((sbyte)TimeZoneInfo.Local.BaseUtcOffset.Hours);
            _Stream.Write((sbyte)TimeZoneInfo.Local.BaseUtcOffset.Minutes);

            encryption.EncryptString(_Stream, accountNamePlainText);
            encryption.EncryptString(_Stream, passwordPlainText);
            encryption.EncryptString(_Stream, dob.ToString(Html.DateTimeMMddyyyy));
        }
    }
}
