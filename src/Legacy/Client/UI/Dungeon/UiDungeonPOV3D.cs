/*
 * Renders a 3D dungeon view into an off-screen render target and moves a grid-based camera through
 * it from keyboard input. The camera's grid cell and facing live in _CameraPosition. Each Update
 * either applies debug tweaks or turns input into a new MapPoint, which CreateFromMapPoint
 * converts to a world-space pose that DisplayCamera tweens towards. OnDraw, the callback of the
 * render-target child created in Initialize, draws a frustum-culled 10 by 10 grid of coloured
 * floor and ceiling quads plus every Geometry entry, while a debug label shows position and
 * camera. Pressing 1 swaps first-person and isometric profiles by rebuilding the camera.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using BELRIRA.Assets;
using BELRIRA.Assets.Geometry;
using BELRIRA.Assets.Maps;
using BELRIRA.Core.Data.Entities;
using BELRIRA.Core.Display;
using BELRIRA.Core.Display.Camera;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Core.Utilities;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Constants.GUIDs;

namespace BELRIRA.Legacy.Client.UI.Dungeon
{
	internal class UiDungeonPOV3D : AControl
	{
		/// <summary>
		/// One four-vertex buffer shared by every instance and overwritten for each quad drawn.
		/// </summary>
		private static readonly VxData[] _QuadVertices = new VxData[4];

		private Label _Debug;
		private Boolean _CameraIsIsometric;

		internal DisplayCamera Camera { get; private set; }
		internal MapPoint CameraPosition => this._CameraPosition;
		internal readonly List<Tuple<BelriraObjectPosition, BelriraObject>> Geometry = new List<Tuple<BelriraObjectPosition, BelriraObject>>();
		internal readonly EntityCollection Entities = new EntityCollection();

		/// <summary>
		/// World units per tile; it scales the tile quads and is passed to both camera profiles,
		/// which read it only when InitializeCamera runs.
		/// </summary>
		internal float SizeTile = 8f;
		private float _SizeCeiling = 0.817f;

		private MapPoint _CameraPosition = new MapPoint(4, 1, 0, EDirection4.South);

		internal UiDungeonPOV3D(Int32 width, Int32 height)
		{
			this.Width = width;
			this.Height = height;
			this.InitializeCamera();
		}

		private void InitializeCamera()
		{
			// Both profiles list four rotations, one per facing, which CreateFromMapPoint picks by
			// the facing's integer value; the isometric profile also offers four zoom levels that
			// F cycles through.
			DisplayCameraProfile profileMedieval = new DisplayCameraProfile(fieldOfView: 40f, heightCamera: 0.861f, tileSize: new Vector3(this.SizeTile), offset: new Vector3(0.5f, -0.4375f, 0.54625f), rotations: new Single[] { 0, 90, 180, 270 }, pitches: new[] { 7.55f }, zooms: new[] { 1f }, isIsometric: false);
			DisplayCameraProfile profileIsoParallax = new DisplayCameraProfile(fieldOfView: 40f, heightCamera: 0.861f, tileSize: new Vector3(this.SizeTile), offset: new Vector3(0.5f), rotations: new[] { 135f, 225f, 315f, 45f }, pitches: new[] { -30f }, zooms: new[] { 4f, 2f, 16f, 8f }, isIsometric: true);

			DisplayCameraProfile profile = this._CameraIsIsometric ? profileIsoParallax : profileMedieval;
			// A fresh camera is built on every call, so toggling the profile drops the old
			// camera's zoom and any running move; Set places it at once rather than tweening.
			this.Camera = new DisplayCamera(profile, true);
			this.Camera.Set(UiDungeonPOV3D.CreateFromMapPoint(this._CameraPosition, this.Camera));
		}
		internal override void Initialize()
		{
			// The 3D scene is drawn by OnDraw into this render-target child, not directly in Draw.
			this.ChildAdd<RenderTargetControl>(new RenderTargetControl(this.Width, this.Height, this.OnDraw));
			base.Initialize();
		}
		internal override void Dispose()
		{
			base.Dispose();
		}
		internal override void Update(Double totalSeconds, Double frameSeconds)
		{
			base.Update(totalSeconds, frameSeconds);

			IInput input = CoreBusServices.Get<IInput>();
			// In debug mode the pose is rebuilt from the map point every frame after the debug
			// parameters change, and movement keys are ignored.
			if (this.Camera.IsDebugMode)
			{
				if (input.IsKeyDown(Keys.I))
					this._SizeCeiling -= .0001f;
				if (input.IsKeyDown(Keys.K))
					this._SizeCeiling += .0001f;

				this.Camera.UpdateDebugCameraParameters(input);
				this.Camera.Set(UiDungeonPOV3D.CreateFromMapPoint(this._CameraPosition, this.Camera));
			}
			else
				this.UpdateMoveCamera();

			// Advances any move tween started by UpdateMoveCamera.
			this.Camera.Update(totalSeconds, frameSeconds);

			this.UpdateDebugText();
		}
		private void UpdateMoveCamera()
		{
			// Input is ignored until the current move finishes, so a held key gives one step per
			// completed move.
			if (this.Camera.IsMoveInProgress)
				return;

			Boolean isMove = false;
			Single? zoom = null;
			IInput input = CoreBusServices.Get<IInput>();

			if (input.IsKeyDown(Keys.Q))
			{
				// Adding 3 modulo 4 steps the facing index back by one without going negative,
				// e.g. 0 becomes 3; E below steps it forward, so 3 becomes 0.
				this._CameraPosition.Facing = (EDirection4)(((Int32)this._CameraPosition.Facing + 3) % 4);
				isMove = true;
			}
			if (input.IsKeyDown(Keys.E))
			{
				this._CameraPosition.Facing = (EDirection4)(((Int32)this._CameraPosition.Facing + 1) % 4);
				isMove = true;
			}

			// Computed after any turn, so a turn and a step in the same frame move along the new
			// facing.
			MapPoint.GetForwardAndRight(this._CameraPosition, out OrientedPoint forwardAndRight);
			if (input.IsKeyDown(Keys.W))
			{
				this._CameraPosition += forwardAndRight.Forward;
				isMove = true;
			}
			if (input.IsKeyDown(Keys.S))
			{
				this._CameraPosition -= forwardAndRight.Forward;
				isMove = true;
			}
			if (input.IsKeyDown(Keys.A))
			{
				this._CameraPosition -= forwardAndRight.Right;
				isMove = true;
			}
			if (input.IsKeyDown(Keys.D))
			{
				this._CameraPosition += forwardAndRight.Right;
				isMove = true;
			}
			if (input.IsKeyDown(Keys.F))
			{
				if (this.Camera.AllowedZooms?.Length > 1)
				{
					// IndexOf returns -1 when the current zoom is not in the list, giving index 0,
					// and past the last entry it wraps to 0. With a single allowed zoom, zoom
					// stays null and the move keeps the current zoom.
					Int32 index = Array.IndexOf(this.Camera.AllowedZooms, this.Camera.Zoom) + 1;
					if (index >= this.Camera.AllowedZooms.Length)
						index = 0;
					zoom = this.Camera.AllowedZooms[index];
				}
				isMove = true;
			}

			if (isMove)
			{
				Single moveDuration = .25f;
				if (input.IsKeyDown(Keys.Enter))
					moveDuration += 10f;

				this.Camera.Move(UiDungeonPOV3D.CreateFromMapPoint(this._CameraPosition, this.Camera, zoom), seconds: moveDuration, tween: DisplayCameraTween.EaseOut);
			}

			// A press event rather than IsKeyDown, so holding 1 toggles only once; it is reached
			// only when no move is running.
			if (input.HandleKeyboardEvent(KeyboardEvent.Press, Keys.D1))
			{
				this._CameraIsIsometric = !this._CameraIsIsometric;
				this.InitializeCamera();
			}
		}
		private void UpdateDebugText()
		{
			if (this._Debug == null)
				this._Debug = this.ChildAdd<Label>(2, 2, new Label(this.Width - 4, 40, String.Empty));

			this._Debug.Caption = String.Format("<outline>Position: {0}<br/>Camera: {1}", this._CameraPosition, this.Camera);
		}

		private void OnDraw(DisplayBatch batch, Double totalSeconds)
		{
			this.Camera.CreateVWP(out Matrix view, out Matrix world, out Matrix projection);
			// World-space frustum used to skip tiles that cannot be seen.
			BoundingFrustum bf = new BoundingFrustum(world * (view * projection));

			batch.Begin(resetZ: true, clear: Colors.BlueLight);
			{
				for (int z = 0; z < 10; z++)
				{
					for (int x = 0; x < 10; x++)
					{
						Vector3 posFloor = new Vector3(x, 0, z);
						Vector3 posCeiling = new Vector3(x, this._SizeCeiling, z);
						Vector3 tempMax = posFloor + new Vector3(1f);

						// The box spans the tile from floor level up one full tile in world units,
						// so a tile is drawn if any part of that cube is in view.
						BoundingBox tempBB = new BoundingBox(posFloor * this.SizeTile, tempMax * this.SizeTile);
						if (bf.Contains(tempBB) != ContainmentType.Disjoint)
						{
							// Colour comes from the grid indices: for x = 3, z = 2 it is red 3·20
							// + 50 = 110, green 40, blue 255, since odd columns get full blue;
							// floor and ceiling share it.
							this.DrawTileQuadTile(batch, posFloor, new Color(x * 20 + x % 2 * 50, z * 20 + z % 2 * 50, (x % 2) * 255));
							// Flip mirrors the vertex order of the ceiling quad, which faces the
							// floor.
							this.DrawTileQuadTile(batch, posCeiling, new Color(x * 20 + x % 2 * 50, z * 20 + z % 2 * 50, (x % 2) * 255), flip: true);
						}
					}
				}

				foreach (Tuple<BelriraObjectPosition, BelriraObject> geo in this.Geometry)
				{
					BelriraObjectPosition p = geo.Item1;
					BelriraObject obj = geo.Item2;

					Matrix m = Matrix.Identity;
					// Rotations are in degrees and applied about X, then Y, then Z; a zero
					// rotation skips building the matrix.
					if (p.Rotation != Vector3.Zero)
						m = Matrix.CreateRotationX(MathHelper.ToRadians(p.Rotation.X)) * Matrix.CreateRotationY(MathHelper.ToRadians(p.Rotation.Y)) * Matrix.CreateRotationZ(MathHelper.ToRadians(p.Rotation.Z));

					// Scale first, then rotation, then translation, then the view's world matrix.
					batch.DrawWorldModel(obj, Matrix.CreateScale(p.Scaling) * m * Matrix.CreateTranslation(p.Translation) * world);
				}
			}
			batch.End(projection, view, world);
		}
		internal override void Draw(IUIDisplayBatch batch, Point position, Double totalSeconds)
		{
			base.Draw(batch, position, totalSeconds);
		}
		private void DrawTileQuadTile(DisplayBatch batch, Vector3 position, Color hue, Boolean flip = false)
		{
			BelriraTexture texture = BelriraTexture.PixelOpaque;
			VxData[] vx = UiDungeonPOV3D._QuadVertices;
			Single zoom = this.SizeTile;

			#region Vertex Data

			// Corners of a one-tile square at height position.Y in tile units, scaled by SizeTile
			// to world units.
			vx[0].Position = new Vector3(position.X + 0, position.Y, position.Z + 0) * zoom;
			vx[1].Position = new Vector3(position.X + 1, position.Y, position.Z + 0) * zoom;
			vx[2].Position = new Vector3(position.X + 0, position.Y, position.Z + 1) * zoom;
			vx[3].Position = new Vector3(position.X + 1, position.Y, position.Z + 1) * zoom;

			if (flip)
			{
				// Swapping corners 1 and 2 mirrors the vertex order across the diagonal through
				// corners 0 and 3.
				Vector3 temp = vx[1].Position;
				vx[1].Position = vx[2].Position;
				vx[2].Position = temp;
			}

			vx[0].Hue = vx[1].Hue = vx[2].Hue = vx[3].Hue = hue;

			// Every vertex normal is set to the light direction.
			vx[0].Normal = vx[1].Normal = vx[2].Normal = vx[3].Normal = batch.Light.Direction;

			// Maps the full 512 by 512 region of the opaque pixel texture onto the quad.
			UVUtility.DoQuad(vx, 0, 0, 512, 512, texture);

			#endregion

			batch.DrawWorldQuad("model", vx, texture);
		}

		/// <summary>
		/// The in-tile camera offset turns with the facing: X runs across the view and Y along it,
		/// mirrored as 1 − Y for North and West. For South with the first-person offset (0.5,
		/// −0.4375, 0.54625) and tile size 8, a point with X 4, Y 1, Z 0 gives 36, 4.37 and 4.5.
		/// Facing North, the last value becomes (1 + 1.4375)·8 = 19.5. Map Y feeds the third world
		/// coordinate and map Z the second.
		/// </summary>
		private static DisplayCameraPosition CreateFromMapPoint(MapPoint position, DisplayCamera camera, Single? zoom = null)
		{
			Single offX = 0;
			Single offZ = 0;

			switch (position.Facing)
			{
				case EDirection4.North:
					offX = camera.Offset.X;
					offZ = 1 - camera.Offset.Y;
					break;
				case EDirection4.East:
					offX = camera.Offset.Y;
					offZ = camera.Offset.X;
					break;
				case EDirection4.South:
					offX = camera.Offset.X;
					offZ = camera.Offset.Y;
					break;
				case EDirection4.West:
					offX = 1 - camera.Offset.Y;
					offZ = camera.Offset.X;
					break;
				// Any other facing value keeps both offsets at zero.
				default:
					break;
			}

			// Without an explicit zoom the camera keeps its current one.
			if (!zoom.HasValue)
				zoom = camera.Zoom;

			return new DisplayCameraPosition((position.X + offX) * camera.TileSize.X, (position.Z + camera.Offset.Z) * camera.TileSize.Z, (position.Y + offZ) * camera.TileSize.Y, camera.RotationByIndex((Int32)position.Facing), camera.Pitch, zoom.Value);
		}
	}
}
