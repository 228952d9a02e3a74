/*
 * How an updater handles a resource: build it locally, verify before download, or always download.
 */
namespace BELRIRA.Core.Updating
{
	internal enum EResourceBehavior
	{
		DevEnvOnlyBuildAndDeploy = 0,
		VerifyDownloadAndDeploy = 1,
		AlwaysDownloadAndDeploy = 2
	}
}
