/*
 * Sprites and upscaling ("sprite", "spriteOverEverything", "anisotropic", "upscale"): the texture
 * times the vertex hue, each vertex snapped to the pixel grid of Viewport (the internal resolution
 * for sprites, the output for upscaling) so pixel art keeps whole pixels.
 */
#include "Common.fxh"

float4 MainPS(VertexOut i) : COLOR0
{
	return Finish(tex2D(TextureSampler, i.UV) * i.Hue);
}

TECHNIQUE(Upscale, SnappedVS, MainPS)
