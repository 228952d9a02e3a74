/*
 * Builds the table of named effect states the renderer draws with. Each key pairs a shader loaded
 * through the content manager with a setup callback. A callback receives the batch, the effect
 * with its transparency flag, the device and the projection, view and world matrices. It sets
 * blend, rasterizer, depth and sometimes sampler state on the device, writes the shader
 * parameters, then applies the first pass of the current technique. The static state objects below
 * are shared by every callback, and any device state a callback does not set stays as the previous
 * draw left it.
 */
namespace BELRIRA.Assets
{
	using System;
	using System.IO;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Graphics;
	using BELRIRA.Core;
	using BELRIRA.Core.Display;

	internal static class Effects
	{
		/// <summary>
		/// Multiplies the projection scale terms sent to the billboard shader as ViewportScale;
		/// with 1.0 and projection.M11 = 1.5 the shader gets 1.5 on x.
		/// </summary>
		private static float BillboardWorldResize = 1.0f;
		/// <summary>
		/// Both rasterizer states enable the scissor test, so drawing is clipped to the device's
		/// ScissorRectangle; this one also draws faces of both windings.
		/// </summary>
		internal static readonly RasterizerState CullNone = new RasterizerState() { ScissorTestEnable = true, CullMode = CullMode.None };
		/// <summary>
		/// Culls counter-clockwise faces; every setup callback in this class selects it.
		/// </summary>
		private static readonly RasterizerState CullCCW = new RasterizerState() { ScissorTestEnable = true, CullMode = CullMode.CullCounterClockwiseFace };
		/// <summary>
		/// LessEqual lets a fragment at exactly the stored depth pass, so a later draw at the same
		/// depth still shows.
		/// </summary>
		private static readonly DepthStencilState depthSprite = new DepthStencilState() { DepthBufferFunction = CompareFunction.LessEqual };
		/// <summary>
		/// Always passes the depth test, so opaque spriteOverEverything draws land on top whatever
		/// the depth buffer holds.
		/// </summary>
		private static readonly DepthStencilState depthOverAll = new DepthStencilState() { DepthBufferFunction = CompareFunction.Always };
		/// <summary>
		/// Linear filtering with clamped addressing, so sampling at a texture edge repeats the edge
		/// texel instead of wrapping to the opposite side.
		/// </summary>
		private static readonly SamplerState sampUpscale = new SamplerState()
		{
			AddressU = TextureAddressMode.Clamp,
			AddressV = TextureAddressMode.Clamp,
			AddressW = TextureAddressMode.Clamp,
			Filter = TextureFilter.Linear
		};

		/// <summary>
		/// Each EffectState gets a loaded effect, two flags and a setup callback; only decal sets
		/// the first flag and only spriteOverEverything the second. Several keys load the same
		/// asset name, and ContentManager caches by name, so those keys share one Effect object: a
		/// parameter one callback leaves set is seen by the others until overwritten.
		/// </summary>
		internal static IAssetProvider CreateEffectStateProvider(ContentManager content)
		{
			var result = new CoreEffectStateProvider();
			result.AddAsset("anisotropic", new EffectState(LoadEffect(content, "EffectUpscale"), false, false, DoSetupAnisotropic));
			result.AddAsset("model", new EffectState(LoadEffect(content, "EffectGeometryModel"), false, false, DoSetupGeometryModel));
			result.AddAsset("billboard", new EffectState(LoadEffect(content, "EffectGeometryBillboard"), false, false, DoSetupGeometryBillboard));
			result.AddAsset("decal", new EffectState(LoadEffect(content, "EffectGeometryDecal"), true, false, DoSetupGeometryDecal));
			result.AddAsset("model", new EffectState(LoadEffect(content, "EffectGeometryModel"), false, false, DoSetupGeometryModel));
			result.AddAsset("modelSelected", new EffectState(LoadEffect(content, "EffectGeometryModelSelected"), false, false, DoSetupGeometryModelSelected));
			result.AddAsset("terrain", new EffectState(LoadEffect(content, "EffectGeometryTerrain"), false, false, DoSetupGeometryTerrain));
			result.AddAsset("water", new EffectState(LoadEffect(content, "EffectGeometryWater"), false, false, DoSetupGeometryWater));
			result.AddAsset("sprite", new EffectState(LoadEffect(content, "EffectUpscale"), false, false, DoSetupSprite));
			result.AddAsset("spriteOverEverything", new EffectState(LoadEffect(content, "EffectUpscale"), false, true, DoSetupSpriteOverEverything));
			result.AddAsset("text", new EffectState(LoadEffect(content, "EffectText"), false, false, DoSetupText));
			result.AddAsset("upscale", new EffectState(LoadEffect(content, "EffectUpscale"), false, false, DoSetupUpscaleAnisotropic));
			result.AddAsset("upscalebuffer", new EffectState(LoadEffect(content, "EffectUpscaleToBuffer"), false, false, DoSetupUpscaleToBuffer));
			return result;
		}

		private static Effect LoadEffect(ContentManager content, string assetName)
		{
			// Both paths share the asset name and differ only in extension; when the .fxb file
			// sits beside the .xnb, the .xnb is deleted from disk before loading, so this happens
			// on the first call for that name and the deletion persists.
			string fileName = Path.Combine(content.RootDirectory, assetName) + ".xnb";
			string filename2 = Path.Combine(content.RootDirectory, assetName) + ".fxb";
			if (File.Exists(fileName) && File.Exists(filename2))
			{
				File.Delete(fileName);
			}

			// A null result is turned into an exception that names the asset.
			Effect effect = content.Load<Effect>(assetName);
			if (effect == null)
			{
				throw new Exception("Unable to load effect '" + assetName + "'.");
			}

			return effect;
		}

		/// <summary>
		/// Looks parameters up by name, so every effect passed here must declare ProjectionMatrix,
		/// ViewMatrix and WorldMatrix.
		/// </summary>
		private static void ApplyPVW(Effect effect, Matrix projection, Matrix view, Matrix world)
		{
			effect.Parameters["ProjectionMatrix"].SetValue(projection);
			effect.Parameters["ViewMatrix"].SetValue(view);
			effect.Parameters["WorldMatrix"].SetValue(world);
		}

		/// <summary>
		/// Copies the batch light's ambient and diffuse colours, direction and intensity into the
		/// shader; used by the billboard, model, model selected, terrain and water setups, whose
		/// effects must declare these four parameters.
		/// </summary>
		private static void ApplyLight(Effect effect, HackticsMapLight light)
		{
			effect.Parameters["lightAmbientColor"].SetValue(light.ColorAmbient);
			effect.Parameters["lightDiffuseColor"].SetValue(light.ColorDiffuse);
			effect.Parameters["lightDiffuseDirection"].SetValue(light.Direction);
			effect.Parameters["lightDiffuseIntensity"].SetValue(light.Intensity);
		}

		/// <summary>
		/// Samples with LinearClamp and passes the current device viewport size, e.g. (1280, 720)
		/// for a 1280x720 viewport.
		/// </summary>
		private static void DoSetupAnisotropic(DisplayBatch batch, EffectStateAndExtras effect, GraphicsDevice graphics, Matrix projection, Matrix view, Matrix world)
		{
			graphics.BlendState = BlendState.AlphaBlend;
			graphics.SamplerStates[0] = SamplerState.LinearClamp;
			graphics.RasterizerState = CullCCW;
			// Transparent draws use DepthRead, testing against depth without writing it, so they
			// do not hide geometry drawn behind them afterwards; opaque draws use depthSprite,
			// which also writes depth.
			graphics.DepthStencilState = effect.IsTransparent ? DepthStencilState.DepthRead : depthSprite;
			ApplyPVW(effect.Effect.Effect, projection, view, world);
			effect.Effect.Effect.Parameters["Viewport"].SetValue(new Vector2((float)graphics.Viewport.Width, (float)graphics.Viewport.Height));
			effect.Effect.Effect.Parameters["DrawTransparentPixels"].SetValue(effect.IsTransparent);

			// Apply must come after all SetValue calls, because it commits the parameter values
			// and pass state to the device.
			effect.Effect.Effect.CurrentTechnique.Passes[0].Apply();
		}

		/// <summary>
		/// Sets no sampler, so slot 0 keeps whatever the previous setup chose.
		/// </summary>
		private static void DoSetupGeometryBillboard(DisplayBatch batch, EffectStateAndExtras effect, GraphicsDevice graphics, Matrix projection, Matrix view, Matrix world)
		{
			graphics.BlendState = BlendState.AlphaBlend;
			graphics.RasterizerState = CullCCW;
			graphics.DepthStencilState = effect.IsTransparent ? DepthStencilState.DepthRead : depthSprite;
			ApplyPVW(effect.Effect.Effect, projection, view, world);
			effect.Effect.Effect.Parameters["DrawTransparentPixels"].SetValue(effect.IsTransparent);
			// ViewportScale is the projection's x and y scale terms times BillboardWorldResize;
			// ViewportOffset is minus half of each, e.g. M11 = 2 gives scale 2 and offset -1 on x.
			effect.Effect.Effect.Parameters["ViewportScale"].SetValue(new Vector2(projection.M11 * BillboardWorldResize, projection.M22 * BillboardWorldResize));
			effect.Effect.Effect.Parameters["Viewport"].SetValue(new Vector2(graphics.Viewport.Width, (float)graphics.Viewport.Height));
			effect.Effect.Effect.Parameters["ViewportOffset"].SetValue(new Vector2(projection.M11 * -0.5f, projection.M22 * -0.5f));
			ApplyLight(effect.Effect.Effect, batch.Light);

			effect.Effect.Effect.CurrentTechnique.Passes[0].Apply();
		}

		/// <summary>
		/// Unlit: writes only matrices and the transparency flag, and leaves sampler slot 0
		/// unchanged.
		/// </summary>
		private static void DoSetupGeometryDecal(DisplayBatch batch, EffectStateAndExtras effect, GraphicsDevice graphics, Matrix projection, Matrix view, Matrix world)
		{
			graphics.BlendState = BlendState.AlphaBlend;
			graphics.RasterizerState = CullCCW;
			graphics.DepthStencilState = effect.IsTransparent ? DepthStencilState.DepthRead : depthSprite;
			ApplyPVW(effect.Effect.Effect, projection, view, world);
			effect.Effect.Effect.Parameters["DrawTransparentPixels"].SetValue(effect.IsTransparent);

			effect.Effect.Effect.CurrentTechnique.Passes[0].Apply();
		}

		/// <summary>
		/// Identical in body to the model selected, terrain and water setups; they differ only in
		/// the effect each key passes in.
		/// </summary>
		private static void DoSetupGeometryModel(DisplayBatch batch, EffectStateAndExtras effect, GraphicsDevice graphics, Matrix projection, Matrix view, Matrix world)
		{
			graphics.BlendState = BlendState.AlphaBlend;
			graphics.RasterizerState = CullCCW;
			graphics.DepthStencilState = effect.IsTransparent ? DepthStencilState.DepthRead : depthSprite;
			ApplyPVW(effect.Effect.Effect, projection, view, world);
			effect.Effect.Effect.Parameters["DrawTransparentPixels"].SetValue(effect.IsTransparent);
			ApplyLight(effect.Effect.Effect, batch.Light);

			effect.Effect.Effect.CurrentTechnique.Passes[0].Apply();
		}

		/// <summary>
		/// Same device state and parameters as DoSetupGeometryModel; only the registered shader
		/// differs.
		/// </summary>
		private static void DoSetupGeometryModelSelected(DisplayBatch batch, EffectStateAndExtras effect, GraphicsDevice graphics, Matrix projection, Matrix view, Matrix world)
		{
			graphics.BlendState = BlendState.AlphaBlend;
			graphics.RasterizerState = CullCCW;
			graphics.DepthStencilState = effect.IsTransparent ? DepthStencilState.DepthRead : depthSprite;
			ApplyPVW(effect.Effect.Effect, projection, view, world);
			effect.Effect.Effect.Parameters["DrawTransparentPixels"].SetValue(effect.IsTransparent);
			ApplyLight(effect.Effect.Effect, batch.Light);

			effect.Effect.Effect.CurrentTechnique.Passes[0].Apply();
		}

		/// <summary>
		/// Lit terrain setup; the sampler is left as set by the previous draw.
		/// </summary>
		private static void DoSetupGeometryTerrain(DisplayBatch batch, EffectStateAndExtras effect, GraphicsDevice graphics, Matrix projection, Matrix view, Matrix world)
		{
			graphics.BlendState = BlendState.AlphaBlend;
			graphics.RasterizerState = CullCCW;
			graphics.DepthStencilState = effect.IsTransparent ? DepthStencilState.DepthRead : depthSprite;
			ApplyPVW(effect.Effect.Effect, projection, view, world);
			effect.Effect.Effect.Parameters["DrawTransparentPixels"].SetValue(effect.IsTransparent);
			ApplyLight(effect.Effect.Effect, batch.Light);

			effect.Effect.Effect.CurrentTechnique.Passes[0].Apply();
		}

		/// <summary>
		/// Lit water setup with the same state as the other geometry setups.
		/// </summary>
		private static void DoSetupGeometryWater(DisplayBatch batch, EffectStateAndExtras effect, GraphicsDevice graphics, Matrix projection, Matrix view, Matrix world)
		{
			graphics.BlendState = BlendState.AlphaBlend;
			graphics.RasterizerState = CullCCW;
			graphics.DepthStencilState = effect.IsTransparent ? DepthStencilState.DepthRead : depthSprite;
			ApplyPVW(effect.Effect.Effect, projection, view, world);
			effect.Effect.Effect.Parameters["DrawTransparentPixels"].SetValue(effect.IsTransparent);
			ApplyLight(effect.Effect.Effect, batch.Light);

			effect.Effect.Effect.CurrentTechnique.Passes[0].Apply();
		}

		/// <summary>
		/// Uses point sampling and sizes Viewport from ResolutionInternal.Current rather than the
		/// device viewport, so the shader sees the internal resolution even when the device
		/// viewport differs.
		/// </summary>
		private static void DoSetupSprite(DisplayBatch batch, EffectStateAndExtras effect, GraphicsDevice graphics, Matrix projection, Matrix view, Matrix world)
		{
			graphics.BlendState = BlendState.AlphaBlend;
			graphics.SamplerStates[0] = SamplerState.PointClamp;
			graphics.RasterizerState = CullCCW;
			graphics.DepthStencilState = effect.IsTransparent ? DepthStencilState.DepthRead : depthSprite;
			ApplyPVW(effect.Effect.Effect, projection, view, world);
			effect.Effect.Effect.Parameters["Viewport"].SetValue(new Vector2((float)ResolutionInternal.Current.X, (float)ResolutionInternal.Current.Y));
			effect.Effect.Effect.Parameters["DrawTransparentPixels"].SetValue(effect.IsTransparent);

			effect.Effect.Effect.CurrentTechnique.Passes[0].Apply();
		}

		/// <summary>
		/// Differs from DoSetupSprite only for opaque draws, which use depthOverAll instead of
		/// depthSprite.
		/// </summary>
		private static void DoSetupSpriteOverEverything(DisplayBatch batch, EffectStateAndExtras effect, GraphicsDevice graphics, Matrix projection, Matrix view, Matrix world)
		{
			graphics.BlendState = BlendState.AlphaBlend;
			graphics.SamplerStates[0] = SamplerState.PointClamp;
			graphics.RasterizerState = CullCCW;
			// Transparent draws still use DepthRead, so only opaque draws here ignore the depth
			// buffer.
			graphics.DepthStencilState = effect.IsTransparent ? DepthStencilState.DepthRead : depthOverAll;
			ApplyPVW(effect.Effect.Effect, projection, view, world);
			effect.Effect.Effect.Parameters["Viewport"].SetValue(new Vector2((float)ResolutionInternal.Current.X, (float)ResolutionInternal.Current.Y));
			effect.Effect.Effect.Parameters["DrawTransparentPixels"].SetValue(effect.IsTransparent);

			effect.Effect.Effect.CurrentTechnique.Passes[0].Apply();
		}

		/// <summary>
		/// Point sampling with the device viewport size, so glyph texels are not blended with their
		/// neighbours.
		/// </summary>
		private static void DoSetupText(DisplayBatch batch, EffectStateAndExtras effect, GraphicsDevice graphics, Matrix projection, Matrix view, Matrix world)
		{
			graphics.BlendState = BlendState.AlphaBlend;
			graphics.SamplerStates[0] = SamplerState.PointClamp;
			graphics.RasterizerState = CullCCW;
			graphics.DepthStencilState = effect.IsTransparent ? DepthStencilState.DepthRead : depthSprite;
			ApplyPVW(effect.Effect.Effect, projection, view, world);
			effect.Effect.Effect.Parameters["Viewport"].SetValue(new Vector2(graphics.Viewport.Width, (float)graphics.Viewport.Height));
			effect.Effect.Effect.Parameters["DrawTransparentPixels"].SetValue(effect.IsTransparent);

			effect.Effect.Effect.CurrentTechnique.Passes[0].Apply();
		}

		/// <summary>
		/// Uses sampUpscale with the device viewport size; its key loads the same asset as sprite
		/// and anisotropic.
		/// </summary>
		private static void DoSetupUpscaleAnisotropic(DisplayBatch batch, EffectStateAndExtras effect, GraphicsDevice graphics, Matrix projection, Matrix view, Matrix world)
		{
			graphics.BlendState = BlendState.AlphaBlend;
			graphics.SamplerStates[0] = sampUpscale;
			graphics.RasterizerState = CullCCW;
			graphics.DepthStencilState = effect.IsTransparent ? DepthStencilState.DepthRead : depthSprite;
			ApplyPVW(effect.Effect.Effect, projection, view, world);
			effect.Effect.Effect.Parameters["Viewport"].SetValue(new Vector2(graphics.Viewport.Width, (float)graphics.Viewport.Height));
			effect.Effect.Effect.Parameters["DrawTransparentPixels"].SetValue(effect.IsTransparent);

			effect.Effect.Effect.CurrentTechnique.Passes[0].Apply();
		}

		/// <summary>
		/// Sets no sampler, so it samples with whatever state slot 0 holds from the previous setup.
		/// </summary>
		private static void DoSetupUpscaleToBuffer(DisplayBatch batch, EffectStateAndExtras effect, GraphicsDevice graphics, Matrix projection, Matrix view, Matrix world)
		{
			graphics.BlendState = BlendState.AlphaBlend;
			graphics.RasterizerState = CullCCW;
			graphics.DepthStencilState = effect.IsTransparent ? DepthStencilState.DepthRead : depthSprite;
			ApplyPVW(effect.Effect.Effect, projection, view, world);
			effect.Effect.Effect.Parameters["Viewport"].SetValue(new Vector2(graphics.Viewport.Width, (float)graphics.Viewport.Height));
			effect.Effect.Effect.Parameters["DrawTransparentPixels"].SetValue(effect.IsTransparent);

			effect.Effect.Effect.CurrentTechnique.Passes[0].Apply();
		}
	}
}
