/*
 * Builds the projection matrices for screen-space and world drawing from the current output and
 * internal resolutions.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BELRIRA.Core.Display
{
	internal static class Projections
	{
		#region Constants

		// For World project.
		private const float NearPlane = Int16.MaxValue / 5f;
		private const float FarPlane = Int16.MinValue / 5f;

		#endregion

		#region Projections

		/// <summary>
		/// Spans FinalLeft to FinalRight, which reaches past the viewport in wide fullscreen, with
		/// Y pointing down from the top.
		/// </summary>
		internal static Matrix WholeScreen => Matrix.CreateOrthographicOffCenter(
			ResolutionOutput.FinalLeft, ResolutionOutput.FinalRight,  ResolutionOutput.SizeViewport.Y, 0, -1000, 3000);
		
		internal static Matrix AtResolution(Point resolution) => Matrix.CreateOrthographicOffCenter(
			0, resolution.X,  resolution.Y, 0, -1000, 3000);
		
		internal static float AspectRatio => (float)ResolutionOutput.SizeViewport.X /
		                                     (float)ResolutionOutput.SizeViewport.Y;
		
		/// <summary>
		/// A centered box 2 * resolution.X / scale wide; near and far come from the Int16 limits,
		/// with near positive and far negative.
		/// </summary>
		internal static Matrix WorldIsometric(Vector2 resolution, float scale) => Matrix.CreateOrthographicOffCenter(
			resolution.X/-scale, resolution.X/scale, resolution.Y/-scale, resolution.Y/scale, NearPlane, FarPlane);
		
		internal static Matrix WorldPerspective => Matrix.CreatePerspectiveFieldOfView(
			MathHelper.ToRadians(67f), AspectRatio, 1f, 1000f);
		
		/// <summary>
		/// A static field built once, looking from -Z at the origin with -Y as up.
		/// </summary>
		internal static Matrix WorldIsometricShadow = Matrix.CreateLookAt(
			-Vector3.UnitZ, Vector3.Zero, -Vector3.UnitY);

		#endregion
	}
}
