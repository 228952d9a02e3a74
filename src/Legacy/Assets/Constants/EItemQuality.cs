/*
 * Item quality tiers spaced by 10, so they order by magnitude.
 */
namespace BELRIRA.Legacy.Assets.Constants
{
	/// <summary>
	/// Quality of an item
	/// </summary>
	internal enum EItemQuality
	{
		Normal = 0,
		Magic = 10,
		SetUnused = 20,
		Unique = 30,
	}
}
