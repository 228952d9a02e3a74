/*
 * "text": glyphs from the font canvas (Assets/Fonts/BelriraFont.cs writes the glyph in red, its
 * outline in green and its underline in blue). Glyph and underline take the vertex hue, the outline
 * is black; vertices snap to the pixel grid of Viewport.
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
	float4 t = tex2D(TextureSampler, i.UV);
	return Finish(float4(i.Hue.rgb * saturate(t.r + t.b), t.a * i.Hue.a));
}

TECHNIQUE(Text, MainVS, MainPS)
