/*
 * Tracks the game and graphics device manager handed to Initialize, and derives sizes, the
 * fullscreen horizontal bounds and the largest window scale from them. Initialize must run first,
 * because most members dereference the stored manager. Switching modes sets the preferred back
 * buffer size and the fullscreen flag, then applies both in one ApplyChanges call.
 */
using System;
using BELRIRA.Core.Utilities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BELRIRA.Core.Display
{
	internal static class ResolutionOutput
	{
		private static Game _Game;
		private static GraphicsDeviceManager _Graphics;
		
		/// <summary>
		/// Taken from the monitor's display mode, not from the window or viewport.
		/// </summary>
		internal static float AspectRatio => _Graphics.GraphicsDevice.DisplayMode.AspectRatio;

		/// <summary>
		/// Zero when windowed or when the monitor is narrower than 4:3; otherwise a negative offset
		/// that centers the 4:3 content on a wider screen.
		/// </summary>
		internal static float FinalLeft
		{
			get
			{
				if (!_Graphics.IsFullScreen)
				{
					return 0;
				}
				
				if (AspectRatio < ResolutionInternal.AspectRatio)
				{
					return 0;
				}
				
				// At 16:9 with a 1920-wide viewport: 1920 * (1.778 / 1.333) rounds to 2560, minus
				// 1920 is 640, and halving and negating gives -320.
				return -((int)Math.Round(SizeViewport.X * (AspectRatio / ResolutionInternal.AspectRatio)) - SizeViewport.X) / 2f;
			}
		}
		
		internal static float FinalRight
		{
			get
			{
				if (!_Graphics.IsFullScreen)
				{
					return SizeViewport.X;
				}
				
				if (AspectRatio < ResolutionInternal.AspectRatio)
				{
					return SizeViewport.X;
				}

				// Mirrors FinalLeft: an offset of -320 gives 1920 + 320 = 2240.
				return SizeViewport.X - 1f * FinalLeft;
			}
		}

		// (Actual) back buffer and window size.
		internal static Point SizeBackBuffer => !_Graphics.IsFullScreen
			? new Point(_Game.Window.ClientBounds.Width, _Game.Window.ClientBounds.Height)
			: new Point(_Graphics.GraphicsDevice.DisplayMode.Width, _Graphics.GraphicsDevice.DisplayMode.Height);
		/// <summary>
		/// Client size in logical units, which is the pixel size divided by the HiDPI scale.
		/// </summary>
		internal static Point SizeWindow => new Point((int)(_Game.Window.ClientBounds.Width / Platform.HiDPIScale), (int)(_Game.Window.ClientBounds.Height / Platform.HiDPIScale));
		internal static Point SizeViewport => new Point(_Graphics.GraphicsDevice.Viewport.Width, _Graphics.GraphicsDevice.Viewport.Height);

		internal static void Initialize(Game game, GraphicsDeviceManager graphics)
		{
			_Game = game;
			_Graphics = graphics;

			// Extra defaults.
			// NOTE(#3) MonoGame.WindowsDX used to enable ScissorTestEnable somehow (but not in .NET Core 3). We expect that our Scissor comes with DepthStencil.
			_Graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
		}

		internal static void DebugPrintInfo()
		{
			Tracer.Debug("ResolutionOutput:");
			Tracer.Debug($"Screen={_Graphics.GraphicsDevice.DisplayMode.Width}x{_Graphics.GraphicsDevice.DisplayMode.Height}");
			Tracer.Debug($"HiDPI={Platform.HiDPIScale}");
			Tracer.Debug($"MaxScale={ScaleFactorMax}");
		}

		internal static void ToggleFullscreen()
		{
			if (!Settings.AllowFullScreen)
			{
				return;
			}
			
			// The setting flips first so the branch below applies the new state.
			Settings.IsFullScreen = !Settings.IsFullScreen;

			if (Settings.IsFullScreen)
			{
				SetFullscreen();
			}
			else
			{
				SetWindowed();
			}
		}

		internal static void SetWindowed()
		{
			// Hi-res size times the HiDPI and user scales: 480x360 at scale 2 and HiDPI 1 gives
			// 960x720.
			var clientSize = new Point((int)(ResolutionInternal.SizeHiRes.X * Platform.HiDPIScale * Settings.ScaleFactor),
				(int)(ResolutionInternal.SizeHiRes.Y * Platform.HiDPIScale * Settings.ScaleFactor));
			_Graphics.PreferredBackBufferWidth = clientSize.X;
			_Graphics.PreferredBackBufferHeight = clientSize.Y;
			CoreBusServices.Get<CoreKernel>(true).Window.IsBorderlessEXT = false;
			_Graphics.IsFullScreen = false;
			_Graphics.ApplyChanges();
		}

		internal static void SetFullscreen()
		{
			int clientWidth = _Graphics.GraphicsDevice.DisplayMode.Width;
			int clientHeight = _Graphics.GraphicsDevice.DisplayMode.Height;
			CoreBusServices.Get<CoreKernel>(true).Window.IsBorderlessEXT = false;
			_Graphics.PreferredBackBufferWidth = clientWidth;
			_Graphics.PreferredBackBufferHeight = clientHeight;
			_Graphics.IsFullScreen = true;
			_Graphics.ApplyChanges();
		}
		
		//hack: ignore this, keeping in case it being used.
		internal static float ScaleFactorMin => 1f;
		
		/// <summary>
		/// Largest scale at which a 480x360 frame fits the display, capped at 4. Windowed mode
		/// first takes 24 scaled pixels off the height, so a 1920x1080 screen at HiDPI 1 gives
		/// min(4, 1920/480, 1056/360), about 2.93.
		/// </summary>
		internal static float ScaleFactorMax
		{
			get
			{
				// Settings.Load runs before the graphics device exists and Save after it is gone:
				// no display bounds the scale then, and the ScaleFactor getter clamps again later.
				if (_Graphics?.GraphicsDevice == null) return float.MaxValue;

				int screenWidth = _Graphics.GraphicsDevice.DisplayMode.Width;
				int screenHeight = _Graphics.GraphicsDevice.DisplayMode.Height;
				
				if (!_Graphics.IsFullScreen)
				{
					screenHeight -= (int)(24f * Platform.HiDPIScale);
				}
				
				// dscale, hack
				if (Platform.PlatformType == Platform.MACOS)
				{
					// The int cast drops any fraction of the HiDPI scale before multiplying.
					screenWidth  *= (int)Platform.HiDPIScale;
					screenHeight *= (int)Platform.HiDPIScale;
				}
				
				float scaleMin = 4f; 
				
				if (screenWidth / (480f * Platform.HiDPIScale) < scaleMin)
				{
					scaleMin = screenWidth / (480f * Platform.HiDPIScale);
				}
				
				if (screenHeight / (360f * Platform.HiDPIScale) < scaleMin)
				{
					scaleMin = screenHeight / (360f * Platform.HiDPIScale);
				}
				
				return scaleMin;
			}
		}
	}
}
