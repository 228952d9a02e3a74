/*
 * Localized text of the account's contact information window (the email sign-up): its title and
 * explanation, the field's label, the two opt-ins and the invalid address message.
 */
using BELRIRA.Legacy.Assets.Localization;

namespace BELRIRA
{
	internal static class LoginLang
	{
		internal static string UpdateContactInformation() => AutoLocalizeNumbers.Localize(LocIdx.EmailAskTitle);
		internal static string UpdateContactInformationSub() => AutoLocalizeNumbers.Localize(LocIdx.EmailAskText);
		internal static string EmailAddress() => AutoLocalizeNumbers.Localize(LocIdx.EmailAskPrompt);
		internal static string NotifyMeNewsLetter() => AutoLocalizeNumbers.Localize(LocIdx.EmailSignUpNewsletter);
		internal static string NotifyMeTest() => AutoLocalizeNumbers.Localize(LocIdx.EmailSignUpBetaTesting);
		internal static string MsgInvalidEmail(string email) => AutoLocalizeNumbers.Localize(LocIdx.EmailSignUpEmailNotValid, email);
	}
}
