/*
 * Tags a method as the reader for chunks carrying this identifier.
 */
namespace BELRIRA.Assets
{
	internal class ChunkHandlerAttribute : System.Attribute
	{
		public readonly string Identifier;

		public ChunkHandlerAttribute(string identifier)
		{
			Identifier = identifier;
		}
	}
}
