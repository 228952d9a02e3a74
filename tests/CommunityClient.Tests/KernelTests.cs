/*
 * The start, the effects and the input rules. MonoGame allows one Game per process, so one fixture
 * starts the client through its own entry point on a thread (SDL's offscreen video, from
 * test.runsettings), in the test process's empty local folder, with settings that point the patch
 * site at a port of this machine where nothing answers; at the end it presses Quit and checks that
 * the client ended and saved its settings. The input tests feed keyboard states to InputManagers
 * of their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BELRIRA.Core;
using BELRIRA.Core.Display;
using BELRIRA.Core.Input;
using BELRIRA.Core.Modes;
using BELRIRA.Core.Modes.ModesFM;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Core.UI.Controls.Stacks;
using BELRIRA.Core.UI.Text;
using BELRIRA.Legacy.Client.Modes.DevKit;
using BELRIRA.Legacy.Client.Modes.Loading;
using BELRIRA.Legacy.Client.UI.Controls;
using BELRIRA.Legacy.Client.UI.Views;
using Xunit;

// The client keeps its services on one static bus (CoreBusServices): test classes that register
// them (a UserInterface, the file system, the kernel) run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BELRIRA.Tests
{
	// Platform keeps the first local folder it reads (Tracer logs there, the kernel's settings lie
	// there): the test process gets one empty folder before any test runs.
	internal static class LocalFolder
	{
		[ModuleInitializer]
		internal static void Create() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("client-tests").FullName);
	}

	public sealed class KernelFixture : IDisposable
	{
		private readonly string _Settings;
		private readonly Thread _Client;
		private Exception _Failure;

		public KernelFixture()
		{
			string local = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
			Directory.CreateDirectory(Path.Combine(local, "CommunityKit", "Settings"));
			_Settings = Path.Combine(local, "CommunityKit", "Settings", "settings.xml");
			File.WriteAllText(_Settings, "<settings patchSite=\"http://127.0.0.1:1\" serverIP=\"127.0.0.1\" />");

			_Client = new Thread(() => { try { Program.Main(new string[0]); } catch (Exception x) { _Failure = x; } });
			_Client.Start();
			WaitFor(() => CoreBusServices.Get<UserInterface>()?.GetControlOrChildMatchingThisType<UiViewPatch>()?.IsInitialized == true);
		}

		internal static void WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < 600 && !condition(); i++) Thread.Sleep(50);
			Assert.True(condition());
		}

		public void Dispose()
		{
			UiButton quit = CoreBusServices.Get<UserInterface>().GetControlOrChildMatchingThisType<UiButton>();
			quit.InvokeMouseClick(quit.AreaScreen.Center, MouseButton.Left);
			Assert.True(_Client.Join(TimeSpan.FromSeconds(30)));
			Assert.Null(_Failure);
			Assert.Contains("newScaleFactor", File.ReadAllText(_Settings));
		}
	}

	// Run alone, after the parallel tests: some of those register a UserInterface of their own.
	[CollectionDefinition("Kernel", DisableParallelization = true)]
	public sealed class KernelCollection : ICollectionFixture<KernelFixture> { }

	[Collection("Kernel")]
	public sealed class KernelTests
	{
		private sealed class Typing : AControl
		{
			internal string Typed = "";
			protected override void KeyboardEventPress(InputEventKeyboard e) => Typed += e.KeyChar;
		}

		private static InputManager Poll(InputManager input, double seconds, params Keys[] keys)
		{
			input.Update(seconds, true, new KeyboardState(keys), default);
			return input;
		}

		[Fact]
		public void TheLoadingModeShowsThePatchServerErrorAndAQuitButton()
		{
			var ui = CoreBusServices.Get<UserInterface>();
			Assert.IsType<ModeLoading>(CoreBusServices.Get<CoreKernel>().CurrentMode);

			KernelFixture.WaitFor(() => ui.GetControlOrChildMatchingThisType<UiButton>()?.IsInitialized == true);
			string[] status = ui.GetControlOrChildMatchingThisType<RenderedTextList>().GetAllEntries().ToArray();
			Assert.Contains(status, s => s.Contains("unable to connect to the patch server"));
		}

		[Fact]
		public void TheToolsArgumentOpensTheChoiceScreenWhoseEntriesOpenTheTrackerThePovAndTheNormalStart()
		{
			var kernel = CoreBusServices.Get<GameKernel>();
			var ui = CoreBusServices.Get<UserInterface>();
			bool hiRes = Settings.IsHiResMode;
			Platform.Args = new[] { Platform.ARG_TOOLS };
			try
			{
				Type[] modes = { typeof(ModeFMTracker), typeof(ModePov3D), typeof(ModeLoading) };
				for (int i = 0; i < modes.Length; i++)
				{
					kernel.LoadModeInit();
					KernelFixture.WaitFor(() => kernel.CurrentMode is ModeChoiceScreenNoDeps && ui.GetControlOrChildMatchingThisType<VStack>()?.IsInitialized == true);
					Button choice = ui.GetControlOrChildMatchingThisType<VStack>().Children.OfType<Button>().ElementAt(i);
					choice.InvokeMouseClick(choice.AreaScreen.Center, MouseButton.Left);
					KernelFixture.WaitFor(() => kernel.CurrentMode.GetType() == modes[i]);
				}
			}
			finally
			{
				Platform.Args = new string[0];
				Settings.IsHiResMode = hiRes;
			}
			KernelFixture.WaitFor(() => ui.GetControlOrChildMatchingThisType<UiButton>()?.IsInitialized == true);
		}

		[Fact]
		public void EveryEffectFindsEachParameterItsSetupSets()
		{
			// Effects.cs sets parameters by name; one that the compiled shader dropped is null. The
			// setups run on the game thread, before a frame's draw, on the kernel's device.
			var failures = new List<string>();
			bool done = false;
			EventSink.DrawHandler setUpAll = null;
			setUpAll = (batch, totalSeconds) =>
			{
				EventSink.BeforeDraw -= setUpAll;
				foreach (EffectState state in CoreBusAssets.GetAll<EffectState>())
				{
					try { state.DoSetup(batch, new EffectStateAndExtras(state), CoreBusServices.Get<CoreKernel>().GraphicsDevice, Matrix.Identity, Matrix.Identity, Matrix.Identity); }
					catch (Exception x) { failures.Add(state.Effect.Name + ": " + x.Message); }
				}
				done = true;
			};
			EventSink.BeforeDraw += setUpAll;
			KernelFixture.WaitFor(() => done);
			Assert.Empty(failures);
		}

		[Fact]
		public void AKeyGivesOneDownAndOnePressEachTakenOnceWithExactlyItsModifiers()
		{
			var input = Poll(new InputManager(), 1, Keys.LeftControl, Keys.Left);
			Assert.False(input.HandleKeyboardEvent(KeyboardEvent.Down, Keys.Left));
			Assert.True(input.HandleKeyboardEvent(KeyboardEvent.Down, Keys.Left, control: true));
			Assert.False(input.HandleKeyboardEvent(KeyboardEvent.Down, Keys.Left, control: true));
			Assert.True(input.HandleKeyboardEvent(KeyboardEvent.Press, Keys.Left, control: true));

			Poll(input, 1.1, Keys.LeftControl, Keys.Left);
			Assert.False(input.HandleKeyboardEvent(KeyboardEvent.Down, Keys.Left, control: true));
			Poll(input, 1.2, Keys.LeftControl);
			Assert.True(input.HandleKeyboardEvent(KeyboardEvent.Up, Keys.Left, control: true));
		}

		[Fact]
		public void AHeldRepeatKeyPressesAgainAfterThePause()
		{
			var input = Poll(new InputManager(), 1, Keys.Back);
			Poll(input, 1 + Settings.PauseBeforeKeyPressRepeatSeconds / 2, Keys.Back);
			Assert.False(input.HandleKeyboardEvent(KeyboardEvent.Press, Keys.Back));
			Poll(input, 1 + Settings.PauseBeforeKeyPressRepeatSeconds, Keys.Back);
			Assert.True(input.HandleKeyboardEvent(KeyboardEvent.Press, Keys.Back));
			Assert.False(input.HandleKeyboardEvent(KeyboardEvent.Down, Keys.Back));
		}

		[Fact]
		public void WhileAnEditableControlHasTheFocusAHotkeyThatChecksTheChatNeedsAlt()
		{
			var ui = CoreBusServices.Get<UserInterface>();
			AControl focus = ui.KeyboardFocusControl;
			ui.KeyboardFocusControl = new Typing { IsEditable = true };
			try
			{
				var input = Poll(new InputManager(), 1, Keys.C);
				Assert.False(input.HandleKeyboardEvent(KeyboardEvent.Down, Keys.C, checkChatModal: true));
				Assert.True(input.HandleKeyboardEvent(KeyboardEvent.Down, Keys.C));
				Poll(Poll(input, 2), 3, Keys.LeftAlt, Keys.C);
				Assert.True(input.HandleKeyboardEvent(KeyboardEvent.Down, Keys.C, checkChatModal: true));
			}
			finally
			{
				ui.KeyboardFocusControl = focus;
			}
		}

		[Fact]
		public void KeyPressesGoToTheFocusedControlWhichTakesThemIfEditableUnlessAnInputBlockerTakesAll()
		{
			var input = new InputManager();
			var ui = new UserInterface(input);
			var typing = ui.ChildAdd(new Typing { IsEditable = true });
			ui.KeyboardFocusControl = typing;

			Poll(input, 1, Keys.A);
			ui.Update(1, 0.016);
			Assert.Equal("a", typing.Typed);
			Assert.False(input.HandleKeyboardEvent(KeyboardEvent.Press, Keys.A));
			Assert.True(input.HandleKeyboardEvent(KeyboardEvent.Down, Keys.A));

			// The backslash key of a US keyboard.
			Poll(Poll(input, 1.5), 2, Keys.OemPipe);
			ui.Update(2, 0.016);
			Assert.Equal("a\\", typing.Typed);

			ui.AddInputBlocker(this);
			Poll(Poll(input, 2), 3, Keys.B);
			ui.Update(3, 0.016);
			Assert.Equal("a\\", typing.Typed);
			Assert.False(input.HandleKeyboardEvent(KeyboardEvent.Down, Keys.B));
		}
	}
}
