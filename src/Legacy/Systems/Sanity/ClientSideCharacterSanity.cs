using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Localization;

namespace BELRIRA.Legacy.Systems.Sanity
{
    static class ClientSideCharacterSanity
    {
        /// <summary>My logic for verifying that a client does have the rights to change their character name to a point they can login</summary>
        internal static bool VerifyIdentity(string identityName, string identityEpithet, ECharacterRace identityRace, ECharacterClass identityClass, ECharacterAlignment identityAlignment, out string errorMessage)
        {
            errorMessage = null;
            //Basic checks for name
            if (!ChatSanity.VerifyStringAscii(identityName, 3, 12, false, false, false))
            {//ChatSanity includes valid size range checks
                errorMessage = AutoLocalizeNumbers.Localize(LocIdx.CharNameLength);
                return false;//Fail if null, or too short, too long, or not valid ascii
            }

            //Title names
            if (!ChatSanity.VerifyStringAscii(identityEpithet, 0, 12, true, true, true))
            {//ChatSanity includes valid size range checks
                errorMessage = AutoLocalizeNumbers.Localize(LocIdx.CharEpithetLength);
                return false;//Fail if null, or too short, too long, or not valid ascii
            }

            //My Points of validation are a lesser version of the properties on the identity itself so they can be compared here
            if ((byte)identityRace < (byte)(byte)ECharacterRace.Human || (byte)identityRace > (byte)ECharacterRace.Max)
            {
                errorMessage = AutoLocalizeNumbers.Localize(LocIdx.CharRaceInvalid);
                return false;
            }
            if ((byte)identityClass < (byte)ECharacterClass.Barbarian || (byte)identityClass > (byte)ECharacterClass.Max)
            {
                errorMessage = AutoLocalizeNumbers.Localize(LocIdx.CharClassInvalid);
                return false;
            }
            if ((byte)identityAlignment < (byte)ECharacterAlignment.Harmony || (byte)identityAlignment > (byte)ECharacterAlignment.Max)
            {
                errorMessage = AutoLocalizeNumbers.Localize(LocIdx.CharAlignInvalid);
                return false;
            }

            return true;//All Checks Pass!
        }
    }
}
