/*
 * Shared by the geometry effects: the light that Effects.ApplyLight writes (ambient colour, plus a
 * diffuse colour scaled by its intensity and by how much the vertex normal faces the light
 * direction), applied per vertex to the hue. A vertex without a normal takes the full light.
 */
#include "Common.fxh"

float3 lightAmbientColor;
float3 lightDiffuseColor;
float3 lightDiffuseDirection;
float lightDiffuseIntensity;

float4 Light(float3 normal)
{
	float3 n = mul(normal, (float3x3)WorldMatrix);
	float len = length(n);
	float facing = len > 0.00001 ? saturate(dot(n / len, normalize(lightDiffuseDirection))) : 1;
	return float4(saturate(lightAmbientColor + lightDiffuseColor * lightDiffuseIntensity * facing), 1);
}

VertexOut GeometryVS(VertexIn v)
{
	VertexOut o;
	float4 world = mul(float4(v.Position, 1), WorldMatrix);
	o.Position = ToClip(world);
	o.UV = v.UV;
	o.World = world.xyz;
	o.Hue = v.Hue * Light(v.Normal);
	return o;
}

float4 GeometryPS(VertexOut i) : COLOR0
{
	return Finish(tex2D(TextureSampler, i.UV) * i.Hue);
}
