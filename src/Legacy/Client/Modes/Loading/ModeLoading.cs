using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BELRIRA.Assets;
using BELRIRA.Assets.Fonts;
using BELRIRA.Core;
using BELRIRA.Core.Initialization;
using BELRIRA.Core.Utilities;
using BELRIRA.Legacy.Assets.Loading;
using BELRIRA.Legacy.Client.UI;
using BELRIRA.Legacy.Client.UI.Views;
using BELRIRA.Core.Modes;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Controls;
using BELRIRA.Core.UI.Interfaces;
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.UI.Fonts;

namespace BELRIRA.Legacy.Client.Modes.Loading
{
	internal class ModeLoading : AMode
	{
		private UiViewPatch _View;

		public ModeLoading()
		{
		}

		protected sealed override void OnInitialize()
		{
			// Map backup
			CoreBusAssets.GetAssetProvider<CoreFontProvider>().MapFontName("backup", "large");

			// stop any music playing
			CoreBusServices.Get<AudioService>(false)?.StopMusic();

			// do any initialization needed
			InitSupport.Initialize();

			CoreBusServices.Get<CoreKernel>().HideMousePointer = false;

			// add the manager controls for this mode
			_View = CoreBusServices.Get<UserInterface>().ChildAdd(new UiViewPatch());

			DoPatchLogic();
		}

		protected sealed override void OnDispose()
		{
			// Unmap backup
			CoreBusAssets.GetAssetProvider<CoreFontProvider>().UnmapFontName("large");

			CoreBusServices.Get<CoreKernel>().HideMousePointer = true;
			_View.Dispose();
		}

		protected override void OnUpdate(double totalSeconds, double frameSeconds)
		{
		}

		private void ViewDownloadFile_OnProgress(string progress)
		{
			// show the status text and replace last msg
			ViewShowMessage(progress ?? "", 0, true, false, true);
		}

		private void ViewShowMessage(string msg, int waitMS = 0, bool log = true, bool isError = false, bool replaceLastMsg = false)
		{
			if (replaceLastMsg) _View.RemoveLastText();
			_View.AddStatusText(msg);
			if (log)
			{
				if (isError) Tracer.Error("ModePatch: " + msg);
				else Tracer.Debug("ModePatch: " + msg);
			}

			if (waitMS > 0) Thread.Sleep(waitMS);
		}

		private void DoPlay(bool asDevServer)
		{
			_View.ShowConsolePage();

			if(Platform.IsRunningAsLocalClientApp)
			{
				if (!VerifyAndUpdateResourceFiles())
				{
					ViewCreateQuitBtn();
					return;
				}

				ViewShowMessage("Ready to play!", 3000);
				LoadResourcesAndLoginMode();
			}
			else
			{
				ViewShowMessage($"Launcher will start game in {Platform.PathLocal}", 3000);
				InvokeLocalClientApp(true);
			}
		}

		private void LoadResourcesAndLoginMode()
		{
			Fader.CreateFadeToBlack(static () => {
				// now change the game mode to login and unload this patch mode
				CoreBusServices.Get<GameKernel>().FileSystemLoad();

				// If we have not overridden the default font do so now to our serif default.
				//	This must be done once all the raw glyphmaps have been loaded so it's not caught in
				//	the automatic comparison system for updating raw assets.
				if (CoreBusAssets.GetAsset<IFont>("default", false) == null)
				{
					CoreFontProvider fonts = CoreBusAssets.GetAssetProvider<CoreFontProvider>();

					// This is the temporary default
					fonts.AddAsset("olddefault", BelriraFont.CreateFromGlyphMap("Common\\Fonts\\default", true));
					fonts.AddAsset("newdefault", BelriraFont.CreateFromGlyphMap("Common\\Fonts\\newdefault", true));
					fonts.MapFontName("olddefault", "default");

					fonts.AddAsset("small", BelriraFont.CreateFromGlyphMap("Common\\Fonts\\newsmall", true));

					fonts.AddAsset("large", BelriraFont.CreateFromGlyphMap("Common\\Fonts\\newheading", true));

					AFont.FinalizeAny();
				}

				CoreBusServices.Get<GameKernel>().LoadModePlay();
			}, null, 0f, null, null, true);
		}

		private void DoPatchLogic()
		{
			// You don't actually want to run through the launcher... either you want a quick fix, or you want to re-build the resource files to local resource directory.
			if(LoadingConfig.DEBUG_FORCE_DOWNLOAD_RESOURCES || ((Platform.IsRunningInDebugger || Platform.IsDebugBuild) && !LoadingConfig.DEBUG_FORCE_UPDATE))
			{
				ThreadUtility.DoThreadedAction(DoPatchLogic_Debugger);
			}
			else
			{
				// Client.app run by we don't know the IDs since we didn't ever run the launcher;
				// Client.app's deployment of resources + running with IDs on deployed items should be a thing.
				if (Platform.IsRunningAsLocalClientApp && Platform.IsInvokedFromLauncher)
				{
					ThreadUtility.DoThreadedAction(
						delegate ()
						{
							DoPlay(Platform.IsDevelopmentServerBuild);
						});
				}
				else
				{
					ThreadUtility.DoThreadedAction(DoPatchLogic_NotInvokedByLauncher);
				}
			}
		}

		private void DoPatchLogic_Debugger()
		{
			if (Platform.IsRunningInDebugger || Platform.IsDebugBuild || LoadingConfig.DEBUG_FORCE_DOWNLOAD_RESOURCES)
			{
				_View.ShowConsolePage();

				if(LoadingConfig.DEBUG_FORCE_DOWNLOAD_RESOURCES)
				{
					ViewShowMessage("Debugger: Verifying remote resources, will download resources to build directory.");
					if (!VerifyAndUpdateResourceFiles())
					{
						ViewShowMessage("Debugger: Failed to verify and update resource files.");
					}
				}
				else
				{
					ViewShowMessage("Debugger: Creating file system, deploying to local resources folder.");
					// In Debug mode, we just deploy the resource files to the local folder
					InitSupport.BuildLPKResourcesAndDeployLocally(Platform.PathInputResources, Platform.PathLocalResources, false, "clientonly");
				}

				ViewShowMessage("Debugger: Will run in place.", 1000);

				LoadResourcesAndLoginMode();
			}
		}

		private void DoPatchLogic_NotInvokedByLauncher()
		{
			_View.ShowConsolePage();
			ViewShowMessage("Checking patch version...", 0);
			if (!CheckBuildIdentifiers(out var isMinimumBuild, out var isUpdateAvailable))
			{
				ViewShowMessage("The MedievaLands launcher program was unable to connect to the patch server. Please check that your internet connection is functioning and try to run this program again.");
				ViewCreateQuitBtn();
				return;
			}

			// If we need to download the new source code for the client, handle this here.
			if (!isMinimumBuild)
			{
				ViewShowMessage("A new version of the MedievaLands launcher is available. Please delete your current copy of the program and download the new version from www.game-site.example.");
				ViewCreateQuitBtn();
				return;
			}

			_View.ShowLauncherPage(isUpdateAvailable, BtnSetupPlay_OnClick, BtnSetupUpdate_OnClick, BtnSetupRepair_OnClick, BtnSetupUninstall_OnClick);
		}

		private bool CheckBuildIdentifiers(out bool isMinimumBuild, out bool isUpdateAvailable)
		{
			isMinimumBuild = false;
			isUpdateAvailable = true;

			if (!InitSupport.TryGetRemotePatchBuildID(Platform.PathPatchServer + "/minimum-id.txt", out var minimumId))
			{
				ViewShowMessage("Error: Unable to get minimum build id.", 0, true, true);
				return false;
			}

			if (Platform.BuildIDRunning >= minimumId || LoadingConfig.DEBUG_FORCE_UPDATE)
			{
				isMinimumBuild = true;

				if (!InitSupport.TryGetRemotePatchBuildID(Platform.PathPatchServer + "/build-id.txt", out var patchId))
				{
					ViewShowMessage("Error: Unable to get patch build id.", 0, true, true);
					return false;
				}

				long maxId = Platform.BuildIDRunning > Platform.BuildIDLocal ? Platform.BuildIDRunning : Platform.BuildIDLocal;
				if (LoadingConfig.DEBUG_FORCE_UPDATE || patchId > maxId)
				{
					isUpdateAvailable = true;
				}
				else if (maxId >= patchId)
				{
					CopyRunningToLocalIfRunningIsHigher();
					isUpdateAvailable = false;
				}
				else return false;
			}

			return true;
		}

		private bool DownloadAndInstallProgramUpdate(bool asDevServer)
		{
			ViewShowMessage("Updating program software...");

			const int DOWNLOAD_TRIES = 10;

			try
			{
				// if update dir exists, clear it first
				if (Directory.Exists(Platform.PathLocalUpdates))
				{
					ViewShowMessage("Clearing temporary update folder...");
					if (!InitSupport.DeleteRecursively(Platform.PathLocalUpdates, ViewShowMessage))
					{
						ViewShowMessage("Error: could not clear temporary update folder.", 0, true, true);
						return false;
					}

					ViewShowMessage("Done.");
				}

				ViewShowMessage("Downloading patch...");
				var localPatchFile = Path.Combine(Platform.PathLocalUpdates, Platform.FilenamePatch);

				if (!DownloadUtility.TryDownloadFile(
					Platform.PathPatchServer + "/" + Platform.FilenamePatch,
					localPatchFile,
					DOWNLOAD_TRIES,
					ViewDownloadFile_OnProgress))
				{
					ViewShowMessage("Error: Unable to download patch file.", 0, true, true);
					return false;
				}
				ViewShowMessage("Download complete.");
				ViewShowMessage("Unpacking patch...");

				try
				{
					var lpk = new LPKSingle(localPatchFile);
					try
					{
						lpk.Explode(Path.GetDirectoryName(localPatchFile), true, false);
					}
					finally
					{
						lpk.CloseFile();
					}

					InitSupport.WaitForFileUnlocked(localPatchFile, ViewShowMessage);

					Thread.Sleep(100);
					if (File.Exists(localPatchFile))
					{
						File.Delete(localPatchFile);
					}

					ViewShowMessage("Unpacked.");
				}
				catch (Exception x)
				{
					ViewShowMessage("Error: Failed to unpack client patch. Please try again. If this fails a second time, you may need to download the client from the website.", 0, true, true);
					ViewShowMessage($"Exception: {x.Message}");
					return false;
				}

				ViewShowMessage("Preparing to patch and restart...", 3000);

				// EXECUTE PATCHING!
				// Windows: This all happens in a separate patching application.
				if (Platform.PlatformType == Platform.WINDOWS)
				{
					ViewShowMessage("Windows patch method.", 500);

					var localPatcher = Path.Combine(Platform.PathLocalUpdates, "PatcherWin.exe");
					if (!File.Exists(localPatcher))
					{
						ViewShowMessage("Error: Could not invoke patcher. Please download the client from the website.", 0, true, true);
						return false;
					}

					// if it doesn't exist already create the client app dir - this may happen if the uhh - process exits early and doesn't download the client app?
					if (!Directory.Exists(Platform.PathLocalClientApp))
					{
						Directory.CreateDirectory(Platform.PathLocalClientApp);
					}

					var pid = Process.GetCurrentProcess().Id;
					var parameters = $"{pid} \"{Platform.PathLocalUpdates}\" \"{Platform.PathLocalClientApp}\"";
					Process.Start(localPatcher, parameters);

					CoreBusServices.Get<CoreKernel>().Exit();
					return true;
				}

				// MacOS: For now we're going to attempt to directly update the files instead of using a patching application
				if (Platform.PlatformType == Platform.MACOS)
				{
					ViewShowMessage("MacOS patch method.", 500);

					// If local folder still exists delete it
					if (Directory.Exists(Platform.PathLocalClientApp))
					{
						Directory.Delete(Platform.PathLocalClientApp, true);
					}

					// delete this file so it doesn't copy when we copy the whole folder - this needs to be removed from the client patch pack too
					File.Delete(Path.Combine(Platform.PathLocalUpdates, "filelist.txt"));
					FileMethods.CopyAndReplace(Platform.PathLocalUpdates, Platform.PathLocalClientApp);

					// Invoke client and let the launcher die
					var pathExe = Path.Combine(Platform.PathLocalExe, Platform.FilenameExecutable);
					var makeExeRes = InitUnixInterop.MakeExecutable(pathExe);
					ViewShowMessage($"Make exe results {makeExeRes}");
					Process.Start(pathExe);
					CoreBusServices.Get<CoreKernel>().Exit();
					return true;
				}

				ViewShowMessage($"Error: Cannot update on platform type {Platform.PlatformType}. Please download the client from the website.", 0, true, true);
				return false;
			}
			catch (Exception x)
			{
				ViewShowMessage($"Error: Could not patch: {x.Message}", 0, true, true);
				return false;
			}
		}

		private void ViewCreateQuitBtn()
		{
			UiCtors.CreateButton_TitleScreen(_View, 120, 130, 80, 20, "Quit", BtnQuit_OnClick);
		}

		// handlers

		private void BtnQuit_OnClick(AControl c)
		{
			CoreBusServices.Get<CoreKernel>().Exit();
		}

		private void BtnSetupPlay_OnClick(bool asDevServer)
		{
			ThreadUtility.DoThreadedAction(
				delegate ()
				{
					DoPlay(asDevServer);
				});
		}

		private void BtnSetupUpdate_OnClick(bool asDevServer)
		{
			ThreadUtility.DoThreadedAction(
				delegate ()
				{
					_View.ShowConsolePage();
					if (!DownloadAndInstallProgramUpdate(asDevServer)) ViewCreateQuitBtn();
				});
		}

		private void BtnSetupRepair_OnClick()
		{
			ThreadUtility.DoThreadedAction(
				delegate ()
				{
					_View.ShowConsolePage();

					ViewShowMessage("Deleting local program files...");
					bool allsuccess = true;

					// If currently running, we need to move this exe to a new location or the delete will fail (it will be deleted on exit hopefully)
					if(Platform.IsRunningAsLocalClientApp)
					{
						InitSupport.MoveRunningExeToSecondaryLocation(ViewShowMessage);
					}

					// Delete everything including resources
					if (Directory.Exists(Platform.PathLocalClientApp))
					{
						allsuccess &= InitSupport.DeleteRecursively(Platform.PathLocalClientApp, ViewShowMessage);
					}
					if (Directory.Exists(Platform.PathLocalResources))
					{
						allsuccess &= InitSupport.DeleteRecursively(Platform.PathLocalResources, ViewShowMessage);
					}
					if (Directory.Exists(Platform.PathLocalSettings))
					{
						allsuccess &= InitSupport.DeleteRecursively(Platform.PathLocalSettings, ViewShowMessage);
					}
					if (Directory.Exists(Platform.PathLocalUpdates))
					{
						allsuccess &= InitSupport.DeleteRecursively(Platform.PathLocalUpdates, ViewShowMessage);
					}

					if (allsuccess)
					{
						ViewShowMessage("Success.");
						Platform.ResetBuildIDs();
						if (!DownloadAndInstallProgramUpdate(false)) ViewCreateQuitBtn();
					}
					else
					{
						ViewShowMessage("Error deleting, some files may remain.");
						ViewCreateQuitBtn();
						return;
					}
				});
		}

		private void BtnSetupUninstall_OnClick()
		{
			ThreadUtility.DoThreadedAction(
				delegate ()
				{
					Settings.SaveSettingsOnExit = false;

					_View.ShowConsolePage();

					ViewShowMessage("Uninstalling...");
					bool allsuccess = true;

					// If currently running, we need to move this exe to a new location or the delete will fail (it will be deleted on exit hopefully)
					if (Platform.IsRunningAsLocalClientApp)
					{
						InitSupport.MoveRunningExeToSecondaryLocation(ViewShowMessage);
					}

					// Delete everything including base MLA4 folder, kill everything
					var path = Path.Combine(Platform.PathLocal);
					if (Directory.Exists(path) && !InitSupport.DeleteRecursively(Platform.PathLocal, ViewShowMessage))
					{
						allsuccess = false;
					}

					if (allsuccess)
					{
						ViewShowMessage("Uninstall complete.");
					}
					else
					{
						ViewShowMessage("Error uninstalling, some files may remain.");
					}

					ViewCreateQuitBtn();
				});
		}

		private void InvokeLocalClientApp(bool argRunWithoutLauncher)
		{
			try
			{
				var path = Path.Combine(Platform.PathLocalExe, Platform.FilenameExecutable);
				Tracer.Debug("Preparing to start client.app at " + path);
				// Invoke client.app & quit status check thread

				if (argRunWithoutLauncher)
				{
					// Starts Client with NO_LAUNCHER command-line command telling it that it isn't being ran from launcher.
					Process.Start(path, "NO_LAUNCHER");
				}
				else
				{
					Process.Start(path);
				}

				Tracer.Debug("Beginning client.app, will exit current process... ");
				CoreBusServices.Get<CoreKernel>().Exit();
				Tracer.Debug("Exit invoked.");
			}
			catch (Exception x)
			{
				Tracer.Error("InvokeLocalClientApp: Could not run Process.Start(). " + x.Message + "\n" + x.StackTrace);
				ViewShowMessage($"Error: Could not start the game client: {x.Message}", 0, false, true);
				ViewCreateQuitBtn();
			}
		}

		/// <summary>
		/// Downloads resource manifest file from patch server, then updates local resource directory to match.
		/// </summary>
		/// <returns>true on success</returns>
		private bool VerifyAndUpdateResourceFiles()
		{
			ViewShowMessage("Verifying resource files...");

			try
			{
				var manifestFile = Platform.PathResourceManifest;
				if (!DownloadUtility.TryDownloadFile(Platform.PathPatchServer + "/resources/manifest.csv", manifestFile, 10, null))
				{
					ViewShowMessage("Error: Unable to download resource manifest file.", 0, true, true);
					return false;
				}
				if(!InitSupport.VerifyLocalFilesFromManifest(manifestFile, Platform.PathLocalResources, ViewShowMessage, ViewDownloadFile_OnProgress, LoadingConfig.DEBUG_FORCE_UPDATE))
				{
					return false;
				}

				ViewShowMessage("Resource files up to date.", 1000);
				return true;
			}
			catch (Exception x)
			{
				ViewShowMessage("Error: Error updating resource files: " + x.Message, 0, true, true);
				return false;
			}
		}

		private void CopyRunningToLocalIfRunningIsHigher()
		{
			Tracer.Debug($"ModePatch.CopyRunningToLocalIfRunningIsHigher running={Platform.BuildIDRunning} local={Platform.BuildIDLocal}");

			// this means any old versions throw the message, but since the first time is copying exe over anyway, user doesn't notice anything.
			// Must be an Actual Client Build and not the same folder
			if (Platform.BuildIDRunning > Platform.BuildIDLocal && Platform.PathRunning != Platform.PathLocalClientApp)
			{
				// copy current version to local dir.
				ViewShowMessage("Copying to " + Platform.PathLocal, 0);
				Tracer.Debug("Source=" + Platform.PathRunning);
				Tracer.Debug("Dest=" + Platform.PathLocalClientApp);

				// do the copy
				FileMethods.CopyAndReplace(Platform.PathRunning, Platform.PathLocalClientApp);

				ViewShowMessage("Done!", 500);
			}
		}
	}
}
