/*
 * Contract for an outgoing packet: Compile returns the bytes to send, alongside a Length and a
 * Name.
 */
namespace BELRIRA.Core.Network
{
	public interface ISendPacket
	{
		byte[] Compile();

		int Length { get; }

		string Name { get; }
	}
}
