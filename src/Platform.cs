/*
 * Works out what the client runs on and where it lives: the OS as reported by SDL, the per-user
 * data folder, the folders of the running executable, build IDs read from text files, the display
 * scale and the patch server path. Most values are computed on first read and cached in private
 * fields, where a sentinel value means not yet computed. Initialize must run early: it sets
 * APPLICATION_NAME before PathLocal first caches its folder, then derives the other local paths
 * from PathLocal. Platforms a property does not handle fall through to placeholder strings.
 */
using System;
using System.Diagnostics;
using System.IO;
using SDL2;
using BELRIRA.Core.Utilities;

namespace BELRIRA
{
    //
    // Global (and generally constant) platform properties, such as OS, paths, etc.
    //
    internal static class Platform
    {
        /// <summary>
        /// Set by Initialize. PathLocal builds its cached folder from this value, so it must be
        /// assigned before PathLocal is first read.
        /// </summary>
        internal static string APPLICATION_NAME;
        internal static string PathLocalAutomaps = null;

        private const string AppName = "CommunityKit";

        // Server Communication

        private const string ExeName = "CommunityClient";
        internal const string Website = "https://patches.example";

        // External Paths

        internal static string[] Args = null;

        // Local File Paths (Client Settings and Resources)

        internal static string PathLocalClientApp;    // Actual app (when client spawned as a new app)
        internal static string PathInputResources;
        internal static string PathLocalResources;	  // Client's resource directory
        internal static string PathPatchServer;

        // Constants

        internal const int WINDOWS = 1;
        internal const int MACOS = 2;
        internal const int LINUX = 3;
        internal const long BuildIDDebug = 315889690729661440L;

        internal const string PATCH_FILE_WINDOWS = "patch-win.lpk";
        internal const string PATCH_FILE_MAC = "patch-mac.lpk";
        internal const string BUILD_ID_FILE = "build-id.txt";
        internal const string MINIMUM_ID_FILE = "minimum-id.txt";
        internal const string ARG_RUN_WITHOUT_LAUNCHER = "NO_LAUNCHER";
        internal const string ARG_TOOLS = "TOOLS";

        //
        // Initialization
        //
        public static void Initialize()
        {
            // The order matters: APPLICATION_NAME is set first because the next line reads
            // PathLocal, which caches a folder built from it. A dev.txt file gives names with the
            // Dev suffix, so dev and regular clients keep separate local folders.
            APPLICATION_NAME = IsDevelopmentServerBuild ? AppName + "Dev" : AppName;
            PathLocalAutomaps = Path.Combine(PathLocal, "Automaps");
            PathLocalClientApp = Path.Combine(PathLocal, ExeName + ".app");

            // Goes four levels above PathRunning, and GetFullPath resolves the .. segments into a
            // normalized absolute path.
            PathInputResources = Path.GetFullPath(Path.Combine(PathRunning,
                "..", "..", "..", "..", "KitCommunityRes"));
            PathLocalResources = Path.Combine(PathLocal, "Resources");
            // The same dev flag also picks the patch path suffix, patch-dev instead of patch.
            PathPatchServer = IsDevelopmentServerBuild ? Website + "/patch-dev" : Website + "/patch";
        }

        //
        // Platform Properties (Platform, Build)
        //
        internal static float HiDPIScale
        {
            get
            {
                // -1 means not yet computed. The first read picks one source, and every later read
                // returns the cached value, so DPI changes after that point are not seen.
                if (_CachedHiDPIScale == -1f)
                {
                    if (Environment.GetEnvironmentVariable("FNA_GRAPHICS_ENABLE_HIGHDPI") == "1")
                    {
                        // https://fna-xna.github.io/docs/Concepts%20&%20Features/HighDPI%20&%20Viewport%20Scaling/
                        _CachedHiDPIScale = 2f;
                    }
                    else if (PlatformType == WINDOWS)
                    {
                        SDL.SDL_GetDisplayDPI(0, out float _, out float _, out float ddpi);
                        // Scales against 96 DPI, the Windows baseline: a display reporting 144 DPI
                        // gives 1.5, and 96 gives 1.0. Only display 0 is queried.
                        _CachedHiDPIScale = ddpi / 96.0f;
                    }
                    else
                    {
                        _CachedHiDPIScale = 1.0f;
                    }
                }
                return _CachedHiDPIScale;
            }
        }

        internal static bool IsRunningInDebugger
        {
            get
            {
                return Debugger.IsAttached;
            }
        }

        internal static bool IsRunningAsLocalClientApp
        {
            get
            {
                // A plain substring test, true when the running directory contains
                // PathLocalClientApp anywhere. It relies on Initialize having set
                // PathLocalClientApp.
                return PathRunning.Contains(PathLocalClientApp);
            }
        }

        internal static bool IsInvokedFromLauncher
        {
            get
            {
                // True only when the first argument equals ARG_RUN_WITHOUT_LAUNCHER exactly. A
                // null or empty Args gives false.
                return Args != null && Args.Length > 0 && Args[0] == ARG_RUN_WITHOUT_LAUNCHER;
            }
        }

        /// <summary>
        /// Restores the sentinels so the next read of BuildIDRunning or BuildIDLocal reads its file
        /// again.
        /// </summary>
        internal static void ResetBuildIDs()
        {
            _CachedBuildIDRunning = long.MinValue;
            _CachedBuildIDLocal = long.MinValue;
        }

        internal static long BuildIDRunning
        {
            get
            {
                // Cached after the first read. A missing file, an unreadable file or text that is
                // not a whole number all yield 0, so 0 stands for unknown. A trailing newline in
                // the file is accepted, because long.TryParse's default style allows trailing
                // white space.
                if (_CachedBuildIDRunning == long.MinValue)
                {
                    string buildIDFile = Path.Combine(PathRunningExe, BUILD_ID_FILE);
                    try
                    {
                        // Because of short-circuiting, TryParse runs only when the file exists. A
                        // failed parse already writes 0, and the assignment inside makes that
                        // explicit.
                        if (!File.Exists(buildIDFile) || !long.TryParse(File.ReadAllText(buildIDFile), out _CachedBuildIDRunning))
                        {
                            _CachedBuildIDRunning = 0;
                        }
                    }
                    catch
                    {
                        _CachedBuildIDRunning = 0;
                    }
                    Tracer.Debug($"Platform.BuildIDRunning at {buildIDFile} = {_CachedBuildIDRunning}");
                }
                return _CachedBuildIDRunning;
            }
        }

        internal static long BuildIDLocal
        {
            get
            {
                if (_CachedBuildIDLocal == long.MinValue)
                {
                    // Same scheme as BuildIDRunning, but it reads the copy inside the local client
                    // app, whose location depends on the platform.
                    string buildIDFile = PathLocalBuildID;
                    try
                    {
                        if (!File.Exists(PathLocalBuildID) || !long.TryParse(File.ReadAllText(PathLocalBuildID), out _CachedBuildIDLocal))
                        {
                            _CachedBuildIDLocal = 0;
                        }
                    }
                    catch
                    {
                        _CachedBuildIDLocal = 0;
                    }
                    Tracer.Debug($"Platform.BuildIDLocal at {buildIDFile} = {_CachedBuildIDLocal}");
                }
                return _CachedBuildIDLocal;
            }
        }

        internal static bool IsDebugBuild = false;

        public static bool IsDevelopmentServerBuild
        {
            get
            {
                if (_IsDevelopmentServerBuild == null)
                {
                    // Resolved against the process's current working directory, not the executable
                    // folder, and cached for the life of the process.
                    _IsDevelopmentServerBuild = File.Exists("dev.txt");
                }
                return _IsDevelopmentServerBuild.Value;
            }
        }

        /// <summary>
        /// For their properties, long.MinValue, 0, -1 and null each mean not yet computed.
        /// </summary>
        private static long _CachedBuildIDRunning = long.MinValue;
        private static long _CachedBuildIDLocal = long.MinValue;
        private static string _CachedLocalFolder = null;
        private static int _CachedPlatformType = 0;
        private static float _CachedHiDPIScale = -1f;
        private static bool? _IsDevelopmentServerBuild = null;

        internal static int PlatformType
        {
            get
            {
                // An unrecognised SDL platform name leaves the cache at 0, so the query and the
                // critical log run again on every read.
                if (_CachedPlatformType == 0)
                {
                    string contentLibrary = SDL.SDL_GetPlatform();
                    if (contentLibrary.Equals("Windows"))
                    {
                        _CachedPlatformType = WINDOWS;
                    }
                    else if (contentLibrary.Equals("Mac OS X"))
                    {
                        _CachedPlatformType = MACOS;
                    }
                    else if (contentLibrary.Equals("Linux"))
                    {
                        _CachedPlatformType = LINUX;
                    }
                    else
                    {
                        Tracer.Critical($"Could not determine platform type (unknown type '{contentLibrary}').");
                    }
                }
                return _CachedPlatformType;
            }
        }

        internal static string FilenameExecutable
        {
            get
            {
                switch (PlatformType)
                {
                    case WINDOWS:
                    case LINUX:
                        // On Windows this is the app domain's friendly name, normally the
                        // executable's file name.
                        return AppDomain.CurrentDomain.FriendlyName;
                    case MACOS:
                        return ExeName;
                    default:
                        return "NoExeFile";
                }
            }
        }

        internal static string FilenamePatch
        {
            get
            {
                switch (PlatformType)
                {
                    case WINDOWS:
                    case LINUX:
                        return PATCH_FILE_WINDOWS;
                    case MACOS:
                        return PATCH_FILE_MAC;
                    default:
                        return "NoPatchFile";
                }
            }
        }

        internal static string PathLocal
        {
            get
            {
                // Cached on first read. The folder differs per OS and always ends in
                // APPLICATION_NAME.
                if (_CachedLocalFolder == null)
                {
                    switch (PlatformType)
                    {
                        case WINDOWS:
                            // For example, LocalApplicationData followed by APPLICATION_NAME,
                            // which carries the Dev suffix in a dev build.
                            _CachedLocalFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), APPLICATION_NAME);
                            break;
                        case MACOS:
                            {
                                string home = Environment.GetEnvironmentVariable("HOME");
                                if (string.IsNullOrEmpty(home))
                                {
                                    // Without HOME, the current directory is used and cached.
                                    _CachedLocalFolder = ".";
                                }
                                else
                                {
                                    _CachedLocalFolder = Path.Combine(home, "Documents", "Games", APPLICATION_NAME);
                                }
                                break;
                            }
                        case LINUX:
                            {
                                // Uses XDG_DATA_HOME when it is set, otherwise HOME plus
                                // /.local/share. For example, HOME=/home/u gives
                                // /home/u/.local/share followed by APPLICATION_NAME.
                                string xdgDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
                                if (string.IsNullOrEmpty(xdgDataHome))
                                {
                                    xdgDataHome = Environment.GetEnvironmentVariable("HOME");
                                    if (string.IsNullOrEmpty(xdgDataHome))
                                    {
                                        // Returns without caching, so every later read repeats the
                                        // environment lookups.
                                        return ".";
                                    }
                                    xdgDataHome += "/.local/share";
                                }
                                _CachedLocalFolder = Path.Combine(xdgDataHome, APPLICATION_NAME);
                                break;
                            }
                        default:
                            _CachedLocalFolder = "NoPlatformDirectory";
                            break;
                    }
                }
                return _CachedLocalFolder;
            }
        }

        internal static string PathLocalTemporaryOld
        {
            get
            {
                // A sibling folder of PathLocal whose name is APPLICATION_NAME with an -old
                // suffix.
                return Path.Combine(PathLocal, "..", APPLICATION_NAME + "-old");
            }
        }

        internal static string PathLocalExe
        {
            get
            {
                switch (PlatformType)
                {
                    case WINDOWS:
                    case LINUX:
                        return PathLocalClientApp;
                    case MACOS:
                        // On macOS the executable sits inside the bundle's Contents/MacOS folder;
                        // on Windows it is the app folder itself.
                        return Path.Combine(PathLocalClientApp, "Contents", "MacOS");
                    default:
                        return "NoPathExeDirectory";
                }
            }
        }

        internal static string PathLocalBuildID
        {
            get
            {
                switch (PlatformType)
                {
                    case WINDOWS:
                    case LINUX:
                        return Path.Combine(PathLocalClientApp, BUILD_ID_FILE);
                    case MACOS:
                        // On macOS the build ID file lives in the bundle's Contents/Resources
                        // folder.
                        return Path.Combine(PathLocalClientApp, "Contents", "Resources", BUILD_ID_FILE);
                    default:
                        return "NoPathExeDirectory";
                }
            }
        }

        internal static string PathLocalBuildIDDev
        {
            get
            {
                switch (PlatformType)
                {
                    case WINDOWS:
                    case LINUX:
                        return Path.Combine(PathLocalClientApp, BUILD_ID_FILE);
                    case MACOS:
                        return Path.Combine(PathLocalClientApp, "Contents", "Resources", BUILD_ID_FILE);
                    default:
                        return "NoPathExeDirectory";
                }
            }
        }

        internal static string PathLocalLogs
        {
            get
            {
                return Path.Combine(PathLocal, "Logs");
            }
        }

        internal static string PathLocalSettings
        {
            get
            {
                return Path.Combine(PathLocal, "Settings");
            }
        }

        internal static string PathLocalUpdates
        {
            get
            {
                return Path.Combine(PathLocal, "Updates");
            }
        }

        internal static string PathRunning
        {
            get
            {
                switch (PlatformType)
                {
                    case WINDOWS:
                    case LINUX:
                        return AppDomain.CurrentDomain.BaseDirectory;
                    case MACOS:
                        // On macOS this walks up parent directories from the base directory three
                        // times via GetParent, Parent and Parent; on Windows the base directory is
                        // used directly.
                        return Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.Parent.ToString();
                    default:
                        return "NoPathBaseDirectory";
                }
            }
        }

        internal static string PathRunningExe
        {
            get
            {
                switch (PlatformType)
                {
                    case WINDOWS:
                    case LINUX:
                        return AppDomain.CurrentDomain.BaseDirectory;
                    case MACOS:
                        // On macOS this is a single GetParent step from the base directory, and
                        // BuildIDRunning looks for build-id.txt there.
                        return Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).ToString();
                    default:
                        return "NoPathBaseDirectory";
                }
            }
        }

        internal static string PathResourceManifest
        {
            get
            {
                // Points into the local resources folder, so it is meaningful only after
                // Initialize has set PathLocalResources.
                return Path.Combine(PathLocalResources, "manifest.csv");
            }
        }

    }
    
}
