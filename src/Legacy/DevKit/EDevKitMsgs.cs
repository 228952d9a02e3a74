/*
 * Dev kit message kinds: EnumerateMaps is 0 and MapDataRequest is 1.
 */
namespace BELRIRA.Legacy.DevKit
{
    internal enum EDevKitMsgs
    {
        EnumerateMaps,
        MapDataRequest
    }
}
