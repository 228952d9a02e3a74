/*
 * The game's kernel, which builds on CoreKernel. During startup it registers asset providers,
 * services and the disconnect handler, then loads an initial mode. Every Update it refreshes the
 * window title and advances the registered services. It also manages the loaded resource file
 * system, swaps asset providers per game id, and returns to the play mode when the connection
 * drops.
 */
using System;
using Microsoft.Xna.Framework;

using BELRIRA.Core;
using BELRIRA.Core.Data;
using BELRIRA.Core.Display;
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.IO;
using BELRIRA.Core.Modes;
using BELRIRA.Core.Modes.ModesFM;
using BELRIRA.Core.Network;
using BELRIRA.Core.Utilities;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Assets;
using BELRIRA.Legacy.Assets;
using BELRIRA.Legacy.Client;
using BELRIRA.Legacy.Client.Modes;
using BELRIRA.Legacy.Client.Modes.DevKit;
using BELRIRA.Legacy.Client.Modes.Loading;
using BELRIRA.Legacy.Client.UI.Cursors;

namespace BELRIRA
{
	/// <summary>
	/// Also serves as the IConsole service by writing to the standard console.
	/// </summary>
	internal sealed class GameKernel : CoreKernel, IConsole
	{
		/// <summary>
		/// Base initialization runs first. The effect state provider is then created from Content,
		/// and fonts are loaded from the packaged Fonts.bin.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();

			Window.Title = "MedievaLands";

			CoreBusAssets.Register(Effects.CreateEffectStateProvider(Content));
			CoreBusAssets.Register(new CoreFontProvider("./Content/Fonts.bin"));

			BELRIRA.Core.Display.ResolutionOutput.DebugPrintInfo();
		}

		protected override void LoadContent()
		{
			base.LoadContent();

			CoreBusServices.Register(this);
			// Register hands back the instance it stored, so Initialize runs on the same packet
			// handlers that were registered.
			CoreBusServices.Register(new ClientPacketHandlers()).Initialize();
			CoreBusServices.Register(new AudioService());

			EventSink.Disconnect += EventSink_OnDisconnect;

			// Both mode types must be set before LoadModeInit, which reads them.
			_TypeModeInit = typeof(ModeLoading);
			_TypeModePlay = typeof(ModeLogin);

			LoadModeInit();
		}

		protected override void OnExiting(
			Object sender, ExitingEventArgs args)
		{
			// Disconnects cleanly with ClientDisconnectOK before base shutdown, if the handlers
			// are still registered.
			CoreBusServices
				.Get<ClientPacketHandlers>(true)
				?.Disconnect(DisconnectReason.ClientDisconnectOK);

			base.OnExiting(sender, args);
		}

		/// <summary>
		/// Called every frame. Services that may be absent are skipped via "?.", and the audio
		/// update receives the current music volume each frame.
		/// </summary>
		protected override void Update(GameTime gameTime)
		{
			SetTitle();

			CoreBusServices.Get<ClientAfkHandler>(false)?.Slice();
			CoreBusServices.Get<ClientState>(false)?.Slice();
			CoreBusServices.Get<UiPointerController>(false)?.UpdateCursor();
			CoreBusServices.Get<ClientPacketHandlers>(true).Slice();
			CoreBusServices.Get<AudioService>(false)?.Update(Settings.MusicVolume);
			base.Update(gameTime);
		}

		/// <summary>
		/// A null path falls back to Platform.PathLocalResources. Any existing file system is
		/// unloaded before the new one is loaded and registered.
		/// </summary>
		public void FileSystemLoad(string pathResources = null)
		{
			if (pathResources == null)
			{
				pathResources = Platform.PathLocalResources;
			}

			FileSystemUnload();

			CoreBusServices.Register(
				LPKFileSystem.Load(new string[] {
					pathResources
				}));
		}
		/// <summary>
		/// Does nothing when no LPKFileSystem is registered. Otherwise it raises
		/// "EventFileSystemUnload" by reflection, unloads and unregisters, then blocks the calling
		/// thread for 500 ms.
		/// </summary>
		internal void FileSystemUnload()
		{
			if (CoreBusServices.ServiceExists<LPKFileSystem>())
			{
				Reflections.Invoke("EventFileSystemUnload");
				CoreBusServices.Get<LPKFileSystem>(true).UnloadAll();
				CoreBusServices.Unregister<LPKFileSystem>(true);
				System.Threading.Thread.Sleep(500);
			}
		}
		/// <summary>
		/// All three providers are removed first. For id 1, Twinion is registered and a new
		/// Yserbius is registered both as itself and under the QuarizaAssetProvider type. Id 2
		/// swaps the two. Any other id only logs a critical trace and leaves no provider
		/// registered.
		/// </summary>
		public void LoadAssetProviders(
			Int32 gameID)
		{
			CoreBusServices.Unregister<QuarizaAssetProvider>(false);
			CoreBusServices.Unregister<YserbiusAssetProvider>(false);
			CoreBusServices.Unregister<TwinionAssetProvider>(false);

			switch (gameID)
			{
				case 1:
				{
					CoreBusServices.Register(
						new TwinionAssetProvider());
					CoreBusServices.Register<QuarizaAssetProvider>(
						CoreBusServices.Register(
							new YserbiusAssetProvider()));
					break;
				}
				case 2:
				{
					CoreBusServices.Register(
						new YserbiusAssetProvider());
					CoreBusServices.Register<QuarizaAssetProvider>(
						CoreBusServices.Register(
							new TwinionAssetProvider()));
					break;
				}
				default:
				{
					Tracer.Critical(
						String.Format(
							"Unable to load asset provider for game id == {0}.",
							gameID));
					break;
				}
			}
		}

		/// <summary>
		/// An asterisk marks an inactive window, and the title is only assigned when it changes.
		/// </summary>
		private void SetTitle()
		{
            String end = null;
            if(Platform.IsDevelopmentServerBuild)
            {
                end = IsActive ?
                    "MedievaLands [Dev Server]" :
                    "MedievaLands [Dev Server]*";
            }
            else
            {
                end = IsActive ?
                    "MedievaLands" :
                    "MedievaLands*";
            }

			if (Window.Title != end)
			{
				Window.Title = end;
			}
		}

		/// <summary>
		/// Outside the play mode, the user interface is reset and play mode loads, with one
		/// zero-time mode update when the disconnect was unplanned. An unplanned disconnect shows
		/// the message in every mode.
		/// </summary>
		private void EventSink_OnDisconnect(
			Boolean isPlannedDisconnect,
			DisconnectReason reason)
		{
			if (CurrentMode.GetType() != _TypeModePlay)
			{
				CoreBusServices
					.Get<UserInterface>(false)
					?.Reset(false);

				LoadModePlay();

				if (!isPlannedDisconnect)
				{
					_Modes.Update(0d, 0d);
				}
			}

			if (!isPlannedDisconnect)
			{
				Msgbox.Show("Server connection lost.");
			}
		}

		public void Write(
			String value)
		{
			Console.Write(value);
		}
		public void WriteLine(
			String value)
		{
			Console.WriteLine(value);
		}

		/// <summary>
		/// Exactly one argument equal to ARG_TOOLS opens a chooser with three modes, the last of
		/// which is the normal start. Otherwise the init type loads, or the play mode if no init
		/// type is set.
		/// </summary>
		internal void LoadModeInit()
		{
			if (Platform.Args?.Length == 1 && Platform.Args[0] == Platform.ARG_TOOLS)
			{
				LoadMode(new ModeChoiceScreenNoDeps("Tools",
					Tuple.Create<string, Action>("FM tracker", () => LoadMode(new ModeFMTracker())),
					Tuple.Create<string, Action>("3D POV", () => LoadMode(new ModePov3D())),
					Tuple.Create<string, Action>("Normal start", () => LoadMode(Reflections.Create<AMode>(_TypeModeInit)))));
			}
			else if (_TypeModeInit != null)
			{
				LoadMode(Reflections.Create<AMode>(_TypeModeInit));
			}
			else
			{
				LoadModePlay();
			}
		}
		internal void LoadModePlay()
		{
			LoadMode(Reflections.Create<AMode>(_TypeModePlay));
		}

		private Type _TypeModeInit;
		private Type _TypeModePlay;
	}
}
