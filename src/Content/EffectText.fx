/*
 * "text": glyphs from the font canvas (Assets/Fonts/BelriraFont.cs writes the glyph in red, its
 * outline in green and its underline in blue). Glyph and underline take the vertex hue, the outline
 * is black; vertices snap to the pixel grid of Viewport.
 */
#include "Common.fxh"

float4 MainPS(VertexOut i) : COLOR0
{
	float4 t = tex2D(TextureSampler, i.UV);
	return Finish(float4(i.Hue.rgb * saturate(t.r + t.b), t.a * i.Hue.a));
}

TECHNIQUE(Text, SnappedVS, MainPS)
