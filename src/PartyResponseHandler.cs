/*
 * Callback shape for answering a party request; true approves and false declines it.
 */
namespace BELRIRA
{
	internal delegate void PartyResponseHandler(bool approve);
}
