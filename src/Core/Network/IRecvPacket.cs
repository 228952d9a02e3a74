/*
 * Contract for a received packet, which only has to expose a Name.
 */
namespace BELRIRA.Core.Network
{
	public interface IRecvPacket
	{
		string Name { get; }
	}
}
