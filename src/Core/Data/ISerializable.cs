/*
 * Contract for an object that writes its own data through an IWriter.
 */
using BELRIRA.Core.IO;

namespace BELRIRA.Core.Data
{
	internal interface ISerializable
	{
		void Serialize(IWriter writer);
	}
}
