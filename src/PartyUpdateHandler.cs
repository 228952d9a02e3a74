/*
 * Callback shape for a party update: a member count passed separately from the member serials.
 */
namespace BELRIRA
{
	internal delegate void PartyUpdateHandler(int count, Serial[] members);
}
