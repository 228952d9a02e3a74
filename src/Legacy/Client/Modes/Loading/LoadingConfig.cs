/*
 * Holds two mutable static debug flags for loading, both false by default.
 */
namespace BELRIRA.Legacy.Client.Modes.Loading
{
    internal static class LoadingConfig
    {
        // General
        internal static bool DEBUG_FORCE_UPDATE = false;

        internal static bool DEBUG_FORCE_DOWNLOAD_RESOURCES = false;
    }
}
