/*
 * PNG filter method; 0 (adaptive filtering) is the only value the format defines.
 */
namespace BELRIRA.Core.FileSystem.Processors.PngSupport
{
	public enum EFilterMethod
	{
		AdaptiveFiltering = 0
	}
}
