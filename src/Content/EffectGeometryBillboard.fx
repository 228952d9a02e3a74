/*
 * "billboard": a lit quad that faces the camera. Every corner sits on the anchor position, and
 * Data.xy holds the corner's offset (VxData.CreateBillboard, DataUtility.SetBillboardXY), turned
 * into clip space by ViewportScale and moved by ViewportOffset (half a unit, so texel centres fall
 * on the anchor); the anchor snaps to the pixel grid of Viewport.
 */
#include "Geometry.fxh"

float2 ViewportScale;
float2 ViewportOffset;

VertexOut BillboardVS(VertexIn v)
{
	VertexOut o;
	float4 world = mul(float4(v.Position, 1), WorldMatrix);
	float4 anchor = SnapToPixel(ToClip(world), Viewport);
	anchor.xy += v.Data.xy * ViewportScale + ViewportOffset;
	o.Position = anchor;
	o.UV = v.UV;
	o.World = world.xyz;
	o.Hue = v.Hue * Light(v.Normal);
	return o;
}

TECHNIQUE(Billboard, BillboardVS, GeometryPS)
