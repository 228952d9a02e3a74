/*
 * "modelSelected": the model shader with the selected model brightened by a quarter.
 */
#include "Geometry.fxh"

float4 SelectedPS(VertexOut i) : COLOR0
{
	float4 color = tex2D(TextureSampler, i.UV) * i.Hue;
	return Finish(float4(saturate(color.rgb + 0.25), color.a));
}

TECHNIQUE(ModelSelected, GeometryVS, SelectedPS)
