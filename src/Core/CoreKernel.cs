/*
 * The host of the client on MonoGame's Game. The constructor makes the graphics device manager,
 * hands it to ResolutionOutput and registers the kernel on CoreBusServices; Initialize registers
 * the input (IInput) and the UserInterface in place of any registered before, sizes the back buffer from the internal resolution and
 * Settings.ScaleFactor, and makes the DisplayBatch. A mode given to LoadMode waits in the
 * ModeManager until the next frame, which disposes the current mode and initializes it. Each
 * frame Update sets the bus's time, polls the input, updates the mode and then the UI (which
 * initializes the view a new mode added, before the next frame's network messages reach it, and
 * hands the input to the controls); Draw lets the BeforeDraw listeners render, then draws the UI
 * through the DisplayBatch in the internal resolution. At exit the current mode is disposed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BELRIRA.Core.Display;
using BELRIRA.Core.Input;
using BELRIRA.Core.Modes;
using BELRIRA.Core.UI;

namespace BELRIRA.Core
{
	internal abstract class CoreKernel : Game
	{
		internal static long UtcNowTicks => DateTime.UtcNow.Ticks;

		protected readonly ModeManager _Modes = new ModeManager();
		private readonly GraphicsDeviceManager _Graphics;
		private readonly InputManager _Input = new InputManager();
		private UserInterface _UserInterface;
		private DisplayBatch _Batch;

		internal AMode CurrentMode => _Modes.Current;

		/// <summary>
		/// Hides the system's pointer, so that only the UI's own Pointer is seen.
		/// </summary>
		internal bool HideMousePointer
		{
			get => !IsMouseVisible;
			set => IsMouseVisible = !value;
		}

		protected CoreKernel()
		{
			_Graphics = new GraphicsDeviceManager(this);
			ResolutionOutput.Initialize(this, _Graphics);
			Content.RootDirectory = "Content";
			CoreBusServices.Register<CoreKernel>(this);
		}

		internal void LoadMode(AMode mode)
		{
			_Modes.Next = mode;
		}

		protected override void Initialize()
		{
			CoreBusServices.Register<IInput>(_Input, true);
			_UserInterface = CoreBusServices.Register(new UserInterface(_Input), true);

			if (Settings.IsFullScreen)
				ResolutionOutput.SetFullscreen();
			else
				ResolutionOutput.SetWindowed();
			_Batch = new DisplayBatch(this);

			base.Initialize();
		}

		protected override void Update(GameTime gameTime)
		{
			double totalSeconds = gameTime.TotalGameTime.TotalSeconds;
			double frameSeconds = gameTime.ElapsedGameTime.TotalSeconds;

			CoreBusServices.Tick(totalSeconds, frameSeconds);
			_Input.Update(totalSeconds, IsActive, Keyboard.GetState(), Mouse.GetState());
			_Modes.Update(totalSeconds, frameSeconds);
			_UserInterface.Update(totalSeconds, frameSeconds);

			base.Update(gameTime);
		}

		protected override void Draw(GameTime gameTime)
		{
			double totalSeconds = gameTime.TotalGameTime.TotalSeconds;

			EventSink.InvokeBeforeDraw(_Batch, totalSeconds);
			_Batch.Begin(true, Color.Black);
			_UserInterface.Draw(_Batch, totalSeconds);
			_Batch.EndUI();

			base.Draw(gameTime);
		}

		protected override void OnExiting(object sender, ExitingEventArgs args)
		{
			_Modes.Dispose();
			base.OnExiting(sender, args);
		}
	}
}
