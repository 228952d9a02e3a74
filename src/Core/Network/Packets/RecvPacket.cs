/*
 * Base of every packet the client receives. A received packet is built by its constructor from the
 * PacketReader holding its body (NetworkClient calls that constructor for the code the handler was
 * registered under) and keeps the fields it read; Name is its class name, as logs show it.
 */
namespace BELRIRA.Core.Network.Packets
{
	public abstract class RecvPacket : IRecvPacket
	{
		public string Name => GetType().Name;
	}
}
