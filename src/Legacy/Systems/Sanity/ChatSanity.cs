using System.Text;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Legacy.Systems.Sanity
{
    /// <summary>Collector of logicxs related to checking if a messsage is allowable</summary>
    static class ChatSanity
    {
        /// <summary>Used to build a verified string for transmission to other clients after checking each character</summary>
        private static readonly StringBuilder _StringBuilder = new StringBuilder();

        /// <summary>Entensive check of the speech message to remove any characters that may be deemed illegal and remove then so the message can be transmitted</summary>
        /// <returns>The message to transmit to other clients</returns>
        internal static bool IsChatMessageAcceptable(string inMessage, out string acceptableMessage)
        {
            //Default
            acceptableMessage = null;
            if (string.IsNullOrWhiteSpace(inMessage))
                return false;//Not null, not empty, not all empty spaces
            //Build
            lock(_StringBuilder)
            {
                _StringBuilder.Clear();
                foreach (char c in inMessage)
                {//ASCII Text
                    if (c >= ' ' && c < (char)127)
                        _StringBuilder.Append(c);
                    if (c >= (char)EONEmojicons.Eyes_Open_1 && c <= (char)EONEmojicons.Eyes_Open_Thick_4)
                        _StringBuilder.Append(c);
                }
                acceptableMessage = _StringBuilder.ToString();
            }
            //
            return !string.IsNullOrWhiteSpace(acceptableMessage);
        }

        /// <summary>Verify that a string meets some standards to be considered acceptable to say by a user or to the server as a name,
        /// checks for null, out of the range of min and max length, and for any non-string characters, only pure ASCII is allowed</summary>
        internal static bool VerifyStringAscii(string value, int minLength, int maxLength, bool allowSpaces, bool allowNonAlphaNumberic = true, bool allowEmoticons = true)
        {
            if (value == null || value.Length < minLength || value.Length > maxLength)
                return false;
            for (int i = 0; i < value.Length; i++)
            {
                if (!allowEmoticons && (value[i] >= (char)EONEmojicons.Eyes_Open_1 && (char)value[i] <= (char)EONEmojicons.Eyes_Open_Thick_4))
                    return false;//For some places, we don't want emoticons
                if (value[i] < (char)(allowSpaces ? 32 : 33) || value[i] > (char)127)//Between space and the ending of ASCII
                    return false;
                if (!allowNonAlphaNumberic && !char.IsLetterOrDigit(value[i]))
                    return false;
            }
            return true;
        }
    }
}
