/*
 * Holds the map lighting: a heading angle and an overhead angle in degrees, which together set a
 * normalized light direction, plus an intensity and three colors. While UI mode is on, each getter
 * returns fixed values (the default angles, intensity 1, white colors) in place of the stored
 * ones. Setters still store their input in that mode, and leaving UI mode brings the stored values
 * back.
 */
using System;
using Microsoft.Xna.Framework;

namespace BELRIRA.Core.Display
{
	public class HackticsMapLight
	{
		private const float DefaultHeading = 60f;
		private const float DefaultOverhead = 120f;
		private const float DefaultIntensity = 0.5f;
		private float _HeadingDegrees = DefaultHeading;
		private float _OverheadDegrees = DefaultOverhead;
		private float _Intensity = DefaultIntensity;
		private Vector3 _Direction = new Vector3(1f, 0f, 0f);
		private Vector3 _ColorCoding = Vector3.One;
		private Vector3 _ColorLightAmbient = Vector3.One;
		private Vector3 _ColorLightDiffuse = Vector3.One;

		private bool _UIMode;
		
		/// <summary>
		/// This is refreshed only at construction or when an angle is set, so toggling UI mode
		/// leaves it unchanged.
		/// </summary>
		internal Vector3 Direction => _Direction;
		
		/// <summary>
		/// Builds X and Y from the heading and Z from the overhead angle, then normalizes; with the
		/// defaults 60 and 120 the raw vector (0.5, 0.866, -0.5) becomes about (0.447, 0.775,
		/// -0.447).
		/// </summary>
		private void RecalculateLightDirection()
		{
			_Direction = new Vector3(
				(float)Math.Cos(MathHelper.ToRadians(HeadingDegrees)),
				(float)Math.Sin(MathHelper.ToRadians(HeadingDegrees)),
				(float)Math.Cos(MathHelper.ToRadians(OverheadDegrees)));
			_Direction.Normalize();
		}

		internal float HeadingDegrees
		{
			get
			{
				if (!_UIMode)
				{
					return _HeadingDegrees;
				}
				else
				{
					return DefaultHeading;
				}
			}
			set
			{
				_HeadingDegrees = value;
				RecalculateLightDirection();
			}
		}
		
		internal float OverheadDegrees
		{
			get
			{
				if (!_UIMode)
				{
					return _OverheadDegrees;
				}
				else
				{
					return DefaultOverhead;
				}
			}
			set
			{
				_OverheadDegrees = value;
				RecalculateLightDirection();
			}
		}
		
		internal float Intensity
		{
			get
			{
				if (!_UIMode)
				{
					return _Intensity;
				}
				else
				{
					return 1f;
				}
			}
			set
			{
				_Intensity = value;
			}
		}
		
		internal Vector3 ColorCoding
		{
			get
			{
				if (!_UIMode)
				{
					return _ColorCoding;
				}
				else
				{
					return Vector3.One;
				}
			}
			set
			{
				_ColorCoding = value;
			}
		}
		
		internal Vector3 ColorAmbient
		{
			get
			{
				if (!_UIMode)
				{
					return _ColorLightAmbient;
				}
				else
				{
					return Vector3.One;
				}
			}
			set
			{
				_ColorLightAmbient = value;
			}
		}
		
		internal Vector3 ColorDiffuse
		{
			get
			{
				if (!_UIMode)
				{
					return _ColorLightDiffuse;
				}
				else
				{
					return Vector3.One;
				}
			}
			set
			{
				_ColorLightDiffuse = value;
			}
		}

		internal HackticsMapLight()
		{
			RecalculateLightDirection();
		}
		
		internal void EnterUIMode()
		{
			_UIMode = true;
		}
		
		internal void ExitUIMode()
		{
			_UIMode = false;
		}
	}
}
