/*
 * Shared by the client's effects (Assets/Effects.cs loads them): the shader models, the transform
 * every setup writes (ApplyPVW), DrawTransparentPixels, Viewport, texture slot 0 and the VxData
 * vertex layout (Core/Display/VxData.cs: position, uv, data, normal, hue).
 */
#if OPENGL
	#define SV_POSITION POSITION
	#define VS_SHADERMODEL vs_3_0
	#define PS_SHADERMODEL ps_3_0
#else
	#define VS_SHADERMODEL vs_4_0_level_9_1
	#define PS_SHADERMODEL ps_4_0_level_9_1
#endif

float4x4 WorldMatrix;
float4x4 ViewMatrix;
float4x4 ProjectionMatrix;
bool DrawTransparentPixels;
float2 Viewport;

Texture2D Texture;
sampler2D TextureSampler : register(s0) = sampler_state { Texture = <Texture>; };

struct VertexIn
{
	float3 Position : POSITION0;
	float2 UV : TEXCOORD0;
	float4 Data : TEXCOORD1;
	float3 Normal : NORMAL0;
	float4 Hue : COLOR0;
};

struct VertexOut
{
	float4 Position : SV_POSITION;
	float2 UV : TEXCOORD0;
	float3 World : TEXCOORD1;
	float4 Hue : COLOR0;
};

float4 ToClip(float4 world)
{
	return mul(mul(world, ViewMatrix), ProjectionMatrix);
}

// Moves a clip-space position onto the nearest corner of a grid of viewport pixels.
float4 SnapToPixel(float4 clip, float2 viewport)
{
	float2 pixel = round((clip.xy / clip.w * 0.5 + 0.5) * viewport);
	clip.xy = (pixel / viewport * 2 - 1) * clip.w;
	return clip;
}

// Sprites and text: the vertex in place, snapped to the pixel grid of Viewport.
VertexOut SnappedVS(VertexIn v)
{
	VertexOut o;
	float4 world = mul(float4(v.Position, 1), WorldMatrix);
	o.Position = SnapToPixel(ToClip(world), Viewport);
	o.UV = v.UV;
	o.World = world.xyz;
	o.Hue = v.Hue;
	return o;
}

// Opaque batches write depth, so they drop the texels that are fully transparent; transparent
// batches (depth read only) keep every texel.
float4 Finish(float4 color)
{
	if (!DrawTransparentPixels)
	{
		clip(color.a - 0.5 / 255.0);
	}
	return color;
}

#define TECHNIQUE(name, vs, ps) technique name { pass P0 { VertexShader = compile VS_SHADERMODEL vs(); PixelShader = compile PS_SHADERMODEL ps(); } };
