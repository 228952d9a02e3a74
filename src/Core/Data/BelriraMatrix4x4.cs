/*
 * The 4x4 matrix type BelriraVector4.Transform takes. Nothing reads its values yet, so it holds
 * none.
 */
namespace BELRIRA.Core.Data
{
	internal class BelriraMatrix4x4
	{
	}
}
