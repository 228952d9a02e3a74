/*
 * Sprites and upscaling ("sprite", "spriteOverEverything", "anisotropic", "upscale"): the texture
 * times the vertex hue, each vertex snapped to the pixel grid of Viewport (the internal resolution
 * for sprites, the output for upscaling) so pixel art keeps whole pixels.
 */
#include "Common.fxh"

float2 Viewport;

VertexOut MainVS(VertexIn v)
{
	VertexOut o;
	float4 world = mul(float4(v.Position, 1), WorldMatrix);
	o.Position = SnapToPixel(ToClip(world), Viewport);
	o.UV = v.UV;
	o.World = world.xyz;
	o.Hue = v.Hue;
	return o;
}

float4 MainPS(VertexOut i) : COLOR0
{
	return Finish(tex2D(TextureSampler, i.UV) * i.Hue);
}

TECHNIQUE(Upscale, MainVS, MainPS)
