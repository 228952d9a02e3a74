/*
 * Callback shape for a login reply: the response code plus the enabled LegacyFeatures.
 */
using BELRIRA.Legacy;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA
{
	internal delegate void LoginAcknowledgedHandler(ELoginAttemptResponseCodes responseCode, LegacyFeatures features);
}
