/*
 * String keys for the draw effects; draw calls take one of these as their effectName argument.
 */
namespace BELRIRA.Assets
{
	internal static class EffectNames
	{
		public const string Anisotropic = "anisotropic";
		public const string Billboard = "billboard";
		public const string Decal = "decal";
		public const string Model = "model";
		public const string ModelSelected = "modelSelected";
		public const string Sprite = "sprite";
		public const string SpriteOverEverything = "spriteOverEverything";
		public const string Terrain = "terrain";
		public const string Text = "text";
		/// <summary>
		/// The key here is "upscale", not the member name, so look the effect up by this constant.
		/// </summary>
		public const string UpscaleAnisotropic = "upscale";
		public const string UpscaleToBuffer = "upscalebuffer";
		public const string Water = "water";

		/// <summary>
		/// Default is the same string as Sprite, so both select the "sprite" effect.
		/// </summary>
		public const string Default = Sprite;
	}
}
