namespace BELRIRA.Server.Accounting
{
    internal static class AccountSanity
    {
        internal const int MinimumPasswordLength = 6;
        internal static bool CheckUsername(string un)
        {
            //some checks already completed before this one

            //min length
            if (un.Length < 2) { return false; }

            //check each character, must be valid ascii
            bool ok = !un.StartsWith(" ") && !un.EndsWith(" ");
            for (int i = 0; ok && i < un.Length; ok = BELRIRA.Core.Utilities.TextUtility.IsAllowedUsernameChar(un[i]), i++) ;
            if (!ok) { return false; }

            //all good
            return true;
        }

        internal static bool CheckPassword(string pw, bool checkLength = true)
        {
            //min length
            if (checkLength && pw.Length < MinimumPasswordLength) { return false; }

            //check each character; must not be a control character
            bool ok = true;
            for (int i = 0; ok && i < pw.Length; ok = BELRIRA.Core.Utilities.TextUtility.IsAllowedPasswordChar(pw[i]), i++) ;
            if (!ok) { return false; }

            //all good
            return true;
        }

        internal static bool CheckDateOfBirth(int month, int day, int year)
        {
            if (month < 1 || month > 12) { return false; }
            if (year < 1900 || year > System.DateTime.UtcNow.Year) { return false; }
            if (day < 1 || day > System.DateTime.DaysInMonth(year, month)) { return false; }
            //all good
            return true;
        }

        internal static int CheckAge(System.DateTime birthDate)
        {
            // Get the date right now
            global::System.DateTime now = global::System.DateTime.UtcNow;

            int age = now.Year - birthDate.Year;

            if (now.Month < birthDate.Month || (now.Month == birthDate.Month && now.Day < birthDate.Day)) { age--; }

            return age;
        }
    }
}
