/*
 * The entry point. Keeps the arguments for Platform, runs in the program's own folder (the client
 * reads ./Content whatever folder it was started from), points the SDL2 bindings' "SDL2" library
 * at the SDL that MonoGame ships (one SDL in the process, the one whose video MonoGame starts)
 * before the first SDL call, runs the static Initialize hooks (Platform's paths, GameSafe's game
 * id, the face renderers, the automap's requests), loads the settings, runs the game
 * until it exits and saves the settings. What ends the game goes to an exception file in the local
 * Logs folder, which the next login sends to the server (ClientPacketHandlers.SendStackTraces).
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using SDL2;
using BELRIRA.Core.Utilities;

namespace BELRIRA
{
	internal static class Program
	{
		[STAThread]
		internal static void Main(string[] args)
		{
			Platform.Args = args;
			Environment.CurrentDirectory = AppContext.BaseDirectory;
			NativeLibrary.SetDllImportResolver(typeof(SDL).Assembly, ResolveSdl);
			Reflections.Compile();
			Reflections.Invoke("Initialize");
			Settings.Load();

			using (var kernel = new GameKernel())
			{
				try
				{
					kernel.Run();
				}
				catch (Exception x)
				{
					Tracer.LogToExceptionFile(x.ToString());
					throw;
				}
			}

			Settings.Save();
		}

		/// <summary>
		/// MonoGame's SDL lies in the output's runtimes/RID/native folder, listed in the app's deps
		/// file, so loading it by name the way DllImport would finds that copy.
		/// </summary>
		private static IntPtr ResolveSdl(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
		{
			if (libraryName != "SDL2")
				return IntPtr.Zero;

			string name = OperatingSystem.IsWindows() ? "SDL2.dll"
				: OperatingSystem.IsMacOS() ? "libSDL2-2.0.0.dylib"
				: "libSDL2-2.0.so.0";
			if (NativeLibrary.TryLoad(name, assembly, searchPath, out IntPtr handle))
				return handle;
			return NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, "runtimes", RuntimeInformation.RuntimeIdentifier, "native", name));
		}
	}
}
