/*
 * How far a connection has come through the login handshake; each step needs the ones before it.
 */
namespace BELRIRA.Stubs
{
	internal enum SessionState
	{
		Connected,
		VersionAccepted,
		Encrypted,
		LoggedIn,
		GameSelected
	}
}
