/*
 * Collects draw requests during a frame and replays them on the GPU when End is called. Sprites,
 * text and world quads or triangles go into vertex-list calls, grouped first by effect,
 * transparency flag and the scissor rectangle current at queue time, then by texture. Model meshes
 * become pooled object calls under the same kind of key, and decals go into a list of their own.
 * End draws two layers in a fixed order: ordinary effects first, then those marked OverEverything,
 * with decals between them. It then returns every call to its pool and unbinds the textures. A
 * scissor set with SetScissorRect affects only draws queued after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BELRIRA.Assets;
using BELRIRA.Assets.Geometry;
using BELRIRA.Core.Display.DisplayCalls;
using BELRIRA.Core.Extensions;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Text;
using BELRIRA.Core.Utilities;

namespace BELRIRA.Core.Display
{
	/*********************
	 * Display Data APIs *
	 ********************/
	
	/// <summary>
	/// A DisplayBatch built on generation of "display call" information
	/// </summary>
	internal class DisplayBatch : IUIDisplayBatch, IDisposable
	{
		/// <summary>
		/// Number of texture slots unbound at the end of End, and the length of the all-null
		/// texture array given to the root of a model walk.
		/// </summary>
		private const int MAX_TEXTURE_COUNT = 5;
		/// <summary>
		/// Multiplying a byte channel by this maps 0..255 onto 0..1; for example 128 * (1/255) ≈
		/// 0.502.
		/// </summary>
		private const float COLOR_CHAR_TO_F = 1f / 255f;

		public Viewport Viewport => _Graphics.Viewport;

		public HackticsMapLight Light { get; } = new HackticsMapLight();

		private readonly GraphicsDevice _Graphics;

		/// <summary>
		/// One list per group, holding one vertex-list call per texture. Keys are found by
		/// comparing effect, transparency flag and scissor in GetMatchingVertexList, so two keys
		/// with equal fields are never created.
		/// </summary>
		private readonly Dictionary<EffectStateAndExtras, List<DisplayCallVertexList>> _DisplayCallVertexList;
		/// <summary>
		/// Model calls per group, one entry per mesh or submesh queued; no texture level, unlike
		/// the vertex lists.
		/// </summary>
		private readonly Dictionary<EffectStateAndExtras, List<DisplayCallObject>> _DisplayCallObjectList;
		/// <summary>
		/// Refilled on each layer of End with one entry per six-vertex quad of the transparent
		/// vertex lists, then sorted by Z before drawing.
		/// </summary>
		private readonly List<DisplayCallTransparent> _TransparentBatch;
		/// <summary>
		/// Filled by DrawWorldDecal and drawn once per End, with the "decal" effect, between the
		/// ordinary and OverEverything layers.
		/// </summary>
		private readonly List<DisplayCallDecal> _DecalBatch;
		/// <summary>
		/// Names are looked up in the asset store only once. A null result is stored as well, so a
		/// missing effect is not looked up again.
		/// </summary>
		private readonly Dictionary<string, EffectState> _EffectCache;
		/// <summary>
		/// Stands in for "no textures" until an object in the model tree supplies its own array.
		/// </summary>
		private readonly IBelriraTexture[] _EmptyTextureArray = new IBelriraTexture[MAX_TEXTURE_COUNT];
		
		/// <summary>
		/// Copied into the key of each group created while it is set; null means the group draws to
		/// the full viewport.
		/// </summary>
		private Rectangle? _ScissorRectState;

		public DisplayBatch(Game game)
		{
			this._Graphics = game.GraphicsDevice;
			this._DisplayCallVertexList = new Dictionary<EffectStateAndExtras, List<DisplayCallVertexList>>();
			this._DisplayCallObjectList = new Dictionary<EffectStateAndExtras, List<DisplayCallObject>>();
			this._TransparentBatch = new List<DisplayCallTransparent>(1024);
			this._DecalBatch = new List<DisplayCallDecal>(1024);
			this._EffectCache = new Dictionary<string, EffectState>();
		}

		public void Dispose()
		{
		}

		private EffectState GetEffect(string effectName)
		{
			if (!this._EffectCache.TryGetValue(effectName, out EffectState effect))
			{
				effect = CoreBusAssets.GetAsset<EffectState>(effectName, true, false);
				this._EffectCache[effectName] = effect;
			}
			return effect;
		}

		/// <summary>
		/// The depth counter is reset only on request. The target is cleared only when a colour is
		/// given; otherwise Begin returns before the clear.
		/// </summary>
		public void Begin(bool resetZ = false, Color? clear = null)
		{
			if (resetZ)
			{
				Depth.ResetZ();
			}
			if (clear == null)
			{
				return;
			}
			this._Graphics.Clear(clear.Value);
		}

		public void EndUI()
		{
			this.Light.EnterUIMode();
			// Flushes with a projection built from the internal resolution and identity view and
			// world, so UI positions are in internal-resolution units.
			End(Projections.AtResolution(ResolutionInternal.Current), Matrix.Identity, Matrix.Identity);
			this.Light.ExitUIMode();
		}

		/// <summary>
		/// Actually send the accumulated display calls to the GPU!!
		/// </summary>
		public void End(Matrix projection, Matrix view, Matrix world)
		{
			// Each layer runs the same steps: opaque vertex lists, opaque objects, then the
			// transparent pair. Clearing _TransparentBatch before each EndTransparent keeps
			// first-layer quads from being drawn again in the second layer.
			EndOpaque(_DisplayCallVertexList.Keys.Where(d => !d.Effect.OverEverything && !d.IsTransparent), projection, view, world);
			EndOpaqueObjects(_DisplayCallObjectList.Keys.Where(d => !d.Effect.OverEverything && !d.IsTransparent), projection, view, world);
			this._TransparentBatch.Clear();
			EndTransparent(_DisplayCallVertexList.Keys.Where(d => !d.Effect.OverEverything && d.IsTransparent), projection, view, world);
			EndTransparentObjects(_DisplayCallObjectList.Keys.Where(d => !d.Effect.OverEverything && d.IsTransparent), projection, view, world);
			EndProjectedTextures(projection, view, world);
			EndOpaque(_DisplayCallVertexList.Keys.Where(d => d.Effect.OverEverything && !d.IsTransparent), projection, view, world);
			EndOpaqueObjects(_DisplayCallObjectList.Keys.Where(d => d.Effect.OverEverything && !d.IsTransparent), projection, view, world);
			this._TransparentBatch.Clear();
			EndTransparent(_DisplayCallVertexList.Keys.Where(d => d.Effect.OverEverything && d.IsTransparent), projection, view, world);
			EndTransparentObjects(_DisplayCallObjectList.Keys.Where(d => d.Effect.OverEverything && d.IsTransparent), projection, view, world);
			EndClearDisplayCalls();
			// All calls have been recycled by now, so slots 0..4 are nulled to keep the device
			// from holding textures between frames.
			for (int i = 0; i < MAX_TEXTURE_COUNT; i++)
			{
				this._Graphics.Textures[i] = null;
			}				
		}

		private void EndProjectedTextures(Matrix projection, Matrix view, Matrix world)
		{
			if (_DecalBatch.Count == 0)
			{
				return;
			}

			// Decals share one transparent group key with no scissor, so one state setup covers
			// every decal.
			EffectStateAndExtras effect = new EffectStateAndExtras(GetEffect("decal"), true, null);
			if (effect == null)
			{
				return;
			}
			this.SetGraphicsState(this._Graphics, effect, projection, view, world);
			foreach (DisplayCallDecal call in this._DecalBatch)
			{
				call.Draw(this._Graphics, effect.Effect, BelriraTexture.PixelOpaque);
			}
		}

		/// <summary>
		/// State is set once per group, then each per-texture call in that group draws its
		/// vertices.
		/// </summary>
		private void EndOpaque(IEnumerable<EffectStateAndExtras> batches, Matrix projection, Matrix view, Matrix world)
		{
			foreach (EffectStateAndExtras batch in batches)
			{
				SetGraphicsState(this._Graphics, batch, projection, view, world);

				var displayCalls = this._DisplayCallVertexList[batch];

				foreach (DisplayCallVertexList call in displayCalls)
				{
					call.Draw(this._Graphics, batch.Effect, BelriraTexture.PixelOpaque);
				}
			}
		}

		/// <summary>
		/// Draws nothing itself. Each transparent call is prepared with DrawTransparent and then
		/// split into six-vertex quads, keyed by the Z of the quad's first vertex. For example,
		/// VertexCount 18 gives three entries at bases 0, 6 and 12. Integer division leaves any
		/// vertices past the last full group of six without an entry.
		/// </summary>
		private void EndTransparent(IEnumerable<EffectStateAndExtras> transparentEffects, Matrix projection, Matrix view, Matrix world)
		{
			foreach (EffectStateAndExtras batch in transparentEffects)
			{
				foreach (DisplayCall call in this._DisplayCallVertexList[batch])
				{
					if (call is DisplayCallVertexList backgroundCall)
					{
						backgroundCall.DrawTransparent();
						var alphaDraw = backgroundCall.VertexCount / 6;
						//Z-buffer is broken, do a depth sort ourselves...
						//Now loop through the number of quads in this batch
						for (var index = 0; index < alphaDraw; index++)
						{
							var vertexBase = index * 6;
							//Add a new element for the reorger
							_TransparentBatch.Add(new DisplayCallTransparent(batch, backgroundCall, vertexBase, backgroundCall.Vertices[vertexBase].Position.Z));
						}
					}
				}
			}
		}

		private void EndOpaqueObjects(IEnumerable<EffectStateAndExtras> batches, Matrix projection, Matrix view, Matrix world)
		{
			foreach (EffectStateAndExtras batch in batches)
			{
				SetGraphicsState(this._Graphics, batch, projection, view, world);
				//NO alpha
				foreach (DisplayCallObject call in this._DisplayCallObjectList[batch])
				{
					call.Draw(this._Graphics, batch.Effect, BelriraTexture.PixelOpaque);
				}
			}
		}

		/// <summary>
		/// Transparent-keyed object calls are drawn unsorted, like opaque ones. Afterwards the
		/// quads gathered by EndTransparent are drawn, so this must run after EndTransparent for
		/// the same layer.
		/// </summary>
		private void EndTransparentObjects(IEnumerable<EffectStateAndExtras> batches, Matrix projection, Matrix view, Matrix world)
		{
			//Opaque
			foreach (EffectStateAndExtras batch in batches)
			{
				SetGraphicsState(this._Graphics, batch, projection, view, world);
				//NO alpha
				foreach (DisplayCallObject call in this._DisplayCallObjectList[batch])
				{
					call.Draw(this._Graphics, batch.Effect, BelriraTexture.PixelOpaque);
				}
			}

			//Alpha stuff
			EffectStateAndExtras lastEffectState = null;
			// Ascending Z, so lower Z draws first, and OrderBy keeps insertion order for equal Z.
			// State is reset only when the effect reference changes: a sorted run A, A, B, A sets
			// state three times.
			foreach (DisplayCallTransparent transparentStuff in this._TransparentBatch.OrderBy(d=>d.Z))
			{
				//Change state if effect is different
				if (lastEffectState != transparentStuff.Effect)
				{
					SetGraphicsState(this._Graphics, transparentStuff.Effect, projection, view, world);
					lastEffectState = transparentStuff.Effect;
				}
				transparentStuff.DrawOne(this._Graphics, lastEffectState, BelriraTexture.PixelOpaque);
			}
		}

		/// <summary>
		/// Every call goes back to its pool, and both dictionaries are emptied, so groups and keys
		/// are rebuilt from scratch next frame.
		/// </summary>
		private void EndClearDisplayCalls()
		{
			//Cleanup within each group
			foreach (List<DisplayCallVertexList> batch in this._DisplayCallVertexList.Values)
			{
				foreach (DisplayCallVertexList call in batch)
				{
					DisplayCallVertexList.EnqueueAndClear(call);
				}
				batch.Clear();
			}

			//Reset batch list
			this._DisplayCallVertexList.Clear();

			//Cleanup within each group
			foreach (List<DisplayCallObject> batch in this._DisplayCallObjectList.Values)
			{
				foreach (DisplayCallObject call in batch)
				{
					DisplayCallObject.EnqueueAndClear(call);
				}
				batch.Clear();
			}

			//Reset batch list
			this._DisplayCallObjectList.Clear();
			
			foreach (var decalCall in this._DecalBatch)
			{
				DisplayCallDecal.EnqueueAndClear(decalCall);
			}
			
			this._DecalBatch.Clear();
			DisplayCallVertexList.Debug();
		}

		/// <summary>
		/// Runs the effect's own setup first. The scissor becomes the whole viewport when the key
		/// has none, or is scaled from internal resolution to the viewport otherwise.
		/// </summary>
		private void SetGraphicsState(GraphicsDevice graphics, EffectStateAndExtras effect, Matrix projection, Matrix view, Matrix world)
		{
			effect.Effect.DoSetup(this, effect, graphics, projection, view, world);
			graphics.ScissorRectangle = effect.Scissor == null ? graphics.Viewport.Bounds : CreateViewportBoundsScissor(graphics, effect.Scissor.Value);
		}

		/// <summary>
		/// Convert a point as referred by the BELRIRA resolution to be compatible with the current window's resolution
		/// </summary>
		/// <param name="graphics"></param>
		/// <param name="source"></param>
		/// <returns></returns>
		private Rectangle CreateViewportBoundsScissor(GraphicsDevice graphics, Rectangle source)
		{
			// Example: a 1920x1080 viewport over a 640x360 internal resolution scales by 3 on both
			// axes, so a source rectangle of (10,20,100,50) becomes (30,60,300,150). Rounding
			// before the int cast turns 2.6 into 3 rather than 2.
			var convertedWindowSize = new Vector2((float)graphics.Viewport.Bounds.Width / ResolutionInternal.Current.X, (float)graphics.Viewport.Bounds.Height / ResolutionInternal.Current.Y);
			var convertedRect = new Vector4((float)Math.Round((source.X * convertedWindowSize.X)), (float)Math.Round((source.Y * convertedWindowSize.Y)),
				(float)Math.Round((source.Width * convertedWindowSize.X)), (float)Math.Round((source.Height * convertedWindowSize.Y)));
			return new Rectangle((int)convertedRect.X, (int)convertedRect.Y, (int)convertedRect.Z, (int)convertedRect.W);
		}

		/// <summary>
		/// Glyph positions are taken relative to src, each glyph is trimmed to src's width and
		/// height, and the result is offset to dest. UV holds left, top, right and bottom, and each
		/// trim shifts the matching edge by pixels over texture size. Example: a glyph 10 high at
		/// dy = -5 moves down 5, becomes 5 high and gains 5/Height on UV.Y. At dy = 95 with
		/// src.Height 100 it loses 5 height and 5/Height on UV.W.
		/// </summary>
		public void DrawText(RenderedTextChar[] text, Rectangle dest, int xScroll, int yScroll, Rectangle src, Color? hue = null)
		{
			if (!DrawTextSetup(text, out float rBase, out float gBase, out float bBase, out float alphaBase, hue))
			{
				return;
			}

			foreach (RenderedTextChar t in text)
			{
				RenderedTextChar curText = t;
				//Check for null texture
				if (curText.Texture == null)
				{
					//If it's null no need to draw anything...
					continue;
				}
				float dx = curText.Position.X - src.X;
				float dy = curText.Position.Y - src.Y;
				//Handle scissor
				Vector3 position = new Vector3(dx + dest.X, dy + dest.Y, 0.0f);
				Vector2 localSize = curText.Size;
				Vector4 localUV = curText.UV;
				// Glyphs wholly outside src are skipped, as are glyphs without a texture.
				if (dy < 0)
				{
					if (dy <= -localSize.Y)
					{
						continue;
					}
					position.Y -= dy;
					localSize.Y += dy;
					localUV.Y -= dy / curText.Texture.Height;
				}
				if (dy + curText.Size.Y > src.Height)
				{
					if (dy >= src.Height)
					{
						continue;
					}
					float diff = dy + curText.Size.Y - src.Height;
					localSize.Y -= diff;
					localUV.W -= diff / curText.Texture.Height;
				}
				if (dx < 0)
				{
					if (dx <= -localSize.X)
					{
						continue;
					}
					position.X -= dx;
					localSize.X += dx;
					localUV.X -= dx / curText.Texture.Width;
				}
				if (dx + curText.Size.X > src.Width)
				{
					if (dx >= src.Width)
					{
						continue;
					}
					float diff = dx + curText.Size.X - src.Width;
					localSize.X -= diff;
					localUV.Z -= diff / curText.Texture.Width;
				}
				if (position.Y >= -localSize.Y && position.X >= -localSize.X)
				{
					// Each glyph channel is scaled by the batch hue; for example glyph alpha 255
					// under hue alpha 128 gives 255 * 0.502 ≈ 128.
					Color hueByteColor = new Color((int)((float)curText.Hue.R * rBase), (int)((float)curText.Hue.G * gBase), (int)((float)curText.Hue.B * bBase), (int)((float)curText.Hue.A * alphaBase));
					DrawSprite(curText.EffectName, curText.Texture, position, localSize, localUV, hueByteColor, curText.Data, curText.AsAlphaBlend, null, curText.Skew);
				}
			}
		}

		/// <summary>
		/// Returns false only for null text. The factors default to 1, so without a hue the glyph
		/// colours pass through unchanged.
		/// </summary>
		private bool DrawTextSetup(RenderedTextChar[] text, out float r, out float g, out float b, out float a, Color? hue)
		{
			r = g = b = a = 1.0f;
			if (text == null)
			{
				return false;
			}
			if (hue.HasValue)
			{
				r = hue.Value.R * COLOR_CHAR_TO_F;
				g = hue.Value.G * COLOR_CHAR_TO_F;
				b = hue.Value.B * COLOR_CHAR_TO_F;
				a = hue.Value.A * COLOR_CHAR_TO_F;
			}
			return true;
		}

		/// <summary>
		/// Missing area and UV come from the texture's local size and UV. A UV with any component
		/// above 1 is treated as pixels and divided by the full texture size: (32,0,64,32) on
		/// 256x128 becomes (0.125,0,0.25,0.25). A hue with alpha below 255 turns on alpha blending.
		/// </summary>
		public bool DrawUI(IBelriraTexture texture, Vector3 position, Vector2? area = null, Vector4? uv = null, Color? hue = null, Vector4? data = null, bool asAlphaBlend = false)
		{
			if (texture == null)
			{
				return false;
			}
			if (area == null)
			{
				area = new Vector2((float)texture.LocalWidth, (float)texture.LocalHeight);
			}
			if (uv == null)
			{
				uv = texture.LocalUV;
			}
			else if (uv.Value.X > 1.0 || uv.Value.Y > 1.0 || uv.Value.Z > 1.0 || uv.Value.W > 1.0)
			{
				uv = new Vector4(uv.Value.X / (float)texture.Texture.Width, uv.Value.Y / (float)texture.Texture.Height, uv.Value.Z / (float)texture.Texture.Width, uv.Value.W / (float)texture.Texture.Height);
			}
			if (hue == null)
			{
				hue = Color.White;
			}
			else if (!asAlphaBlend)
			{
				asAlphaBlend = hue.Value.A != byte.MaxValue;
			}
			if (data == null)
			{
				data = Vector4.Zero;
			}
			return DrawSprite("sprite", texture, position, area.Value, uv.Value, hue.Value, data.Value, asAlphaBlend);
		}

		/// <summary>
		/// Check the event queue if a draw call for the appropriate display call exists,
		/// register to it if it exists, or create it from existing stuff first otherwise.
		/// </summary>
		/// <param name="effectName"></param>
		/// <param name="texture"></param>
		/// <param name="position"></param>
		/// <param name="area"></param>
		/// <param name="uv"></param>
		/// <param name="hue"></param>
		/// <param name="data"></param>
		/// <param name="asAlphaBlend"></param>
		/// <param name="rotation"></param>
		/// <param name="skew"></param>
		/// <returns></returns>
		public bool DrawSprite(string effectName, IBelriraTexture texture, Vector3 position, Vector2 area, Vector4 uv, Color hue, Vector4 data, bool asAlphaBlend = false, Vector3? rotation = null, Vector4? skew = null)
		{
			//Quickly grab display call
			EffectState effect = GetEffect(effectName);
			// An unknown effect queues nothing and reports false.
			if (effect == null)
			{
				return false;
			}

			// The quad goes into the transparent group when asked, or when the hue is not fully
			// opaque.
			DisplayCallVertexList displayCallVertexList = GetDisplayCallVertexList(effect, asAlphaBlend || hue.A != byte.MaxValue, texture.Texture);

			//Create display things
			if (position.Z == 0)
			{
				position += Depth.NextZ;
			}
			else
			{
				Depth.SetCurrent(position.Z);
			}
			var newItem = PreTransformedQuad.Create(position, area, uv, hue, data);
			// Skew is applied before rotation; rotation is applied only when given.
			if (skew.HasValue)
			{
				PreTransformedQuad.Skew(newItem, skew.Value);
			}
			if (rotation.HasValue)
			{
				PreTransformedQuad.Rotate(newItem, rotation.Value);
			}
			displayCallVertexList.AddQuad(newItem);

			return true;
		}

		/// <summary>
		/// Same path as DrawSprite, but for a raw Texture2D passed straight to texture grouping.
		/// </summary>
		public bool DrawSpriteTexture2D(string effectName, Texture2D texture, Vector3 position, Vector2 area, Vector4 uv, Color hue, Vector4 data, bool asAlphaBlend = false, Vector3? rotation = null, Vector4? skew = null)
		{
			//Quickly grab display call
			EffectState effect = GetEffect(effectName);

			DisplayCallVertexList displayCallVertexList = GetDisplayCallVertexList(effect, asAlphaBlend || hue.A != byte.MaxValue, texture);

			//Create display things
			if (position.Z == 0)
			{
				position += Depth.NextZ;
			}
			else
			{
				Depth.SetCurrent(position.Z);
			}
			var newItem = PreTransformedQuad.Create(position, area, uv, hue, data);
			if (skew.HasValue)
			{
				PreTransformedQuad.Skew(newItem, skew.Value);
			}
			if (rotation.HasValue)
			{
				PreTransformedQuad.Rotate(newItem, rotation.Value);
			}
			displayCallVertexList.AddQuad(newItem);

			return true;
		}

		/// <summary>
		/// One vertex array is refilled and queued for each glyph that
		/// DisplayCharacter.GetDrawableChars returns. The Y position and height are negated before
		/// the billboard is set.
		/// </summary>
		public void DrawWorldText(string effectName, VxData[] vs, RenderedTextChar[] text, RectangleF dest, RectangleF src, float zoom, Color? hue = null)
		{
			if (!DrawTextSetup(text, out float rBase, out float gBase, out float bBase, out float alphaBase, hue))
			{
				return;
			}

			foreach (DisplayCharacter curText in DisplayCharacter.GetDrawableChars(text, dest, src))
			{
				Color hueByteColor = new Color((int)((float)curText.Hue.R * rBase), (int)((float)curText.Hue.G * gBase), (int)((float)curText.Hue.B * bBase),
					(int)((float)curText.Hue.A * alphaBase));
				vs.SetBillboardXY(zoom, curText.Position.X, -curText.Position.Y, curText.Size.X, -curText.Size.Y);
				vs[0].Data.Z = vs[1].Data.Z = vs[2].Data.Z = vs[3].Data.Z = curText.DataZ;
				// Corner UVs: vertex 0 gets left-top, 1 right-top, 2 left-bottom and 3
				// right-bottom.
				vs[0].UV = new Vector2(curText.UV.X, curText.UV.Y);
				vs[1].UV = new Vector2(curText.UV.Z, curText.UV.Y);
				vs[2].UV = new Vector2(curText.UV.X, curText.UV.W);
				vs[3].UV = new Vector2(curText.UV.Z, curText.UV.W);
				vs[3].Hue = vs[2].Hue = vs[1].Hue = vs[0].Hue = hueByteColor;
				DrawWorldQuad(effectName, vs, curText.Texture);
			}
		}

		/// <summary>
		/// A null texture groups with other untextured quads. Transparency here follows only
		/// asAlphaBlend, not the vertex hues.
		/// </summary>
		public bool DrawWorldQuad(string effectName, VxData[] vs, IBelriraTexture texture, bool asAlphaBlend = false)
		{
			EffectState effect = GetEffect(effectName);
			DisplayCallVertexList call = GetDisplayCallVertexList(effect, asAlphaBlend, texture?.Texture);
			call.AddQuad(vs);
			return true;
		}

		public bool DrawWorldTri(string effectName, VxData[] vs, IBelriraTexture texture, bool asAlphaBlend = false)
		{
			EffectState effect = GetEffect(effectName);
			DisplayCallVertexList call = GetDisplayCallVertexList(effect, asAlphaBlend, texture.Texture);
			call.AddTri(vs);
			return true;
		}

		/// <summary>
		/// Decals come from a pool and are drawn only when End runs, after both transparent passes
		/// of the ordinary layer.
		/// </summary>
		public void DrawWorldDecal(Vector3 position, Vector2 size, IBelriraTexture texture, IEnumerable<BelriraObjectInstance> geometry, Color? hue = null, bool ignoreZ = false)
		{
			DisplayCallDecal call = DisplayCallDecal.Dequeue();
			call.SetData(position, size, texture, geometry, hue, ignoreZ);
			_DecalBatch.Add(call);
		}

		/// <summary>
		/// A null model is ignored. The walk starts with no inherited effect and the empty texture
		/// array.
		/// </summary>
		public void DrawWorldModel(BelriraObject obj, Matrix worldMatrix, string effectOverride = null, bool asAlphaBlend = false, params IEffectParam[] parameters)
		{
			if (obj == null)
			{
				return;
			}

			DrawWorldModelRecursive(null, obj, worldMatrix, _EmptyTextureArray, effectOverride, asAlphaBlend, parameters);
		}

		/// <summary>
		/// An object that is not rendered skips its whole subtree. The effect is chosen in this
		/// order: the override, then the object's own effect, then the one inherited from the
		/// parent, then "sprite". Textures are inherited until an object sets its own.
		/// </summary>
		private void DrawWorldModelRecursive(EffectState effectState, BelriraObject parent, Matrix worldMatrix, IBelriraTexture[] textures, string effectOverride = null, bool asAlphaBlend = false, params IEffectParam[] parameters)
		{
			if (!parent.IsRendered)
			{
				return;
			}

			//Set the data from parent
			if (effectOverride != null)
			{
				effectState = GetEffect(effectOverride);
			}
			else if (parent.Effect != null)
			{
				effectState = GetEffect(parent.Effect);
			}
			if (effectState == null)
			{
				effectState = GetEffect("sprite");
			}

			//Position
			if (parent.Position != null)
			{
				Matrix? localMatrix = null;
				BelriraObjectPosition pos = parent.Position;
				// Rotation angles are in degrees and applied X, then Y, then Z, then translation.
				// Multiplying local * world applies the object's own transform before the
				// parent's. Example: rotation (0,90,0) with translation (1,0,0) turns a point 90°
				// about Y, moves it by 1, then applies the parent world.
				if (parent.Position.Rotation != Vector3.Zero)
				{
					Matrix rotationMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(pos.Rotation.X)) * Matrix.CreateRotationY(MathHelper.ToRadians(pos.Rotation.Y)) * Matrix.CreateRotationZ(MathHelper.ToRadians(pos.Rotation.Z));
					localMatrix = localMatrix == null ? rotationMatrix : localMatrix.Value * rotationMatrix;
				}
				if (parent.Position.Translation != Vector3.Zero)
				{
					Matrix rotationMatrix = Matrix.CreateTranslation(pos.Translation);
					localMatrix = localMatrix == null ? rotationMatrix : localMatrix.Value * rotationMatrix;
				}
				if (localMatrix != null)
				{
					worldMatrix = localMatrix.Value * worldMatrix;
				}
			}

			//Texture
			if (parent.Textures != null)
			{
				textures = parent.Textures;
			}
			
			//Draw geo?
			if (parent is BelriraGeometryMesh geo)
			{
				//Draw with given textures
				//The parenting mesh's world is the parent world
				if (geo.Submeshes == null)
				{
					DrawWorldGeometry(effectState, geo, worldMatrix, textures, null, asAlphaBlend, parameters);
				}
				//Draw submeshes?
				else
				{
					foreach (BelriraGeometrySubmesh subMesh in geo.Submeshes)
					{
						DrawWorldGeometry(effectState, geo, worldMatrix, textures, subMesh, asAlphaBlend, parameters);
					}
				}
			}

			//Recursive call children
			foreach (BelriraObject child in parent.GetChildren())
			{
				DrawWorldModelRecursive(effectState, child, worldMatrix, textures, effectOverride, asAlphaBlend, parameters);
			}
		}

		/// <summary>
		/// Takes a pooled object call and adds it to the group for this effect, alpha flag and the
		/// current scissor.
		/// </summary>
		private void DrawWorldGeometry(EffectState effectState, BelriraGeometryMesh geometry, Matrix worldMatrix, IBelriraTexture[] textures, BelriraGeometrySubmesh submesh = null, bool asAlphaBlend = false, params IEffectParam[] parameters)
		{
			List<DisplayCallObject> list = GetDisplayCallObjectList(effectState, asAlphaBlend);
			DisplayCallObject call = DisplayCallObject.Dequeue();
			if (submesh == null)
			{
				call.SetGeometry(geometry, worldMatrix, textures, parameters);
			}
			else
			{
				call.SetSubmesh(geometry, submesh, worldMatrix, textures, parameters);
			}
			list.Add(call);
		}

		public void SetRenderTarget(RenderTarget2D renderTarget)
		{
			this._Graphics.SetRenderTarget(renderTarget);
		}

		public RenderTarget2D GetNewRenderTarget(int width, int height, bool withDepthBuffer = true)
		{
			// A depth buffer, when requested, uses 24-bit depth with 8-bit stencil; otherwise the
			// target is built with the device's default formats.
			return withDepthBuffer ? new RenderTarget2D(this._Graphics, width, height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8) : new RenderTarget2D(this._Graphics, width, height);
		}

		public void SetScissorRect(Rectangle? r)
		{
			_ScissorRectState = r;
		}

		/// <summary>
		/// First finds or creates the group for the effect, transparency flag and current scissor.
		/// Inside the group, a texture with a non-empty name matches any call whose texture has the
		/// same name, so two different textures with one name share a call. Otherwise textures
		/// match by reference, and null matches null. When nothing matches, a pooled call bound to
		/// this texture is appended.
		/// </summary>
		private DisplayCallVertexList GetDisplayCallVertexList(EffectState effect, bool asTransparent, Texture2D texture)
		{
			//Get a display call value set...
			List<DisplayCallVertexList> set;
			EffectStateAndExtras effectStateAndExtras = GetMatchingVertexList(effect, asTransparent, _ScissorRectState);
			if (effectStateAndExtras != null)
			{
				set = _DisplayCallVertexList[effectStateAndExtras];
			}
			else
			{
				effectStateAndExtras = new EffectStateAndExtras(effect, asTransparent, _ScissorRectState);
				set = new List<DisplayCallVertexList>();
				_DisplayCallVertexList.Add(effectStateAndExtras, set);
			}

			//Get a usable list that matches the texture...
			if (!string.IsNullOrEmpty(texture?.Name))
			{
				if (GetMatchingTextureByName(set, texture.Name, out DisplayCallVertexList matchingDrawCallByTextureName))
				{
					return matchingDrawCallByTextureName;
				}
			}
			else if (GetMatchingTexture(set, texture, out DisplayCallVertexList matchingDrawCall))
			{
				return matchingDrawCall;
			}

			DisplayCallVertexList displayCall = DisplayCallVertexList.Dequeue();
			displayCall.Texture = texture;
			set.Add(displayCall);
			return displayCall;
		}

		private EffectStateAndExtras GetMatchingVertexList(EffectState effect, bool asTransparent, Rectangle? scissorRectState)
		{
			// Linear scan over all keys. Scissors compare as nullable rectangles, so null matches
			// only null.
			return _DisplayCallVertexList.Keys.FirstOrDefault(d => d.Effect == effect && d.IsTransparent == asTransparent && d.Scissor == scissorRectState);
		}

		private bool GetMatchingTextureByName(List<DisplayCallVertexList> calls, string textureName, out DisplayCallVertexList existing)
		{
			foreach (DisplayCallVertexList call in calls)
			{
				if (call.Texture?.Name == textureName)
				{
					existing = call;
					return true;
				}
			}
			existing = null;
			return false;
		}

		/// <summary>
		/// Compares by ==, so only the same texture object, or null with null, matches.
		/// </summary>
		private bool GetMatchingTexture(List<DisplayCallVertexList> calls, Texture2D texture, out DisplayCallVertexList existing)
		{
			foreach (DisplayCallVertexList call in calls)
			{
				if (call.Texture == texture)
				{
					existing = call;
					return true;
				}
			}
			existing = null;
			return false;
		}

		/// <summary>
		/// Same find-or-create as for vertex lists, minus the per-texture level; the current
		/// scissor is read directly from the field.
		/// </summary>
		private List<DisplayCallObject> GetDisplayCallObjectList(EffectState effect, bool asTransparent)
		{
			EffectStateAndExtras effectStateAndExtras = _DisplayCallObjectList.Keys.FirstOrDefault(d => d.Effect == effect && d.IsTransparent == asTransparent && d.Scissor == _ScissorRectState);
			if (effectStateAndExtras != null)
			{
				return _DisplayCallObjectList[effectStateAndExtras];
			}

			effectStateAndExtras = new EffectStateAndExtras(effect, asTransparent, _ScissorRectState);
			var value = new List<DisplayCallObject>();
			_DisplayCallObjectList.Add(effectStateAndExtras, value);
			return value;
		}
	}
}
