/*
 * "decal": projects a texture from above onto geometry (Core/Display/DisplayCalls/DisplayCallDecal.cs).
 * The decal is centred on DecalPosition in the XY plane, DecalSize holds one over its width and
 * height, DecalUV its rectangle in the texture atlas; only surfaces whose height above the decal
 * lies within DecalMinZ..DecalMaxZ take it, tinted by DecalHue.
 */
#include "Common.fxh"

float3 DecalPosition;
float2 DecalSize;
float4 DecalUV;
float DecalMinZ;
float DecalMaxZ;
float4 DecalHue;

VertexOut DecalVS(VertexIn v)
{
	VertexOut o;
	float4 world = mul(float4(v.Position, 1), WorldMatrix);
	o.Position = ToClip(world);
	o.UV = v.UV;
	o.World = world.xyz;
	o.Hue = v.Hue;
	return o;
}

float4 DecalPS(VertexOut i) : COLOR0
{
	float2 local = (i.World.xy - DecalPosition.xy) * DecalSize + 0.5;
	float height = i.World.z - DecalPosition.z;
	clip(local);
	clip(1 - local);
	clip(height - DecalMinZ);
	clip(DecalMaxZ - height);
	return Finish(tex2D(TextureSampler, lerp(DecalUV.xy, DecalUV.zw, local)) * DecalHue);
}

TECHNIQUE(Decal, DecalVS, DecalPS)
