/*
 * Callback shape for a party request, naming the other player by serial.
 */
namespace BELRIRA
{
	internal delegate void PartyRequestHandler(Serial serial);
}
