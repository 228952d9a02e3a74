/*
 * Builds "Version major.minor.build.revision - subtitle" from this assembly's version each time it
 * is read. The subtitle depends on Platform.IsDebugBuild.
 */
using System.Reflection;

namespace BELRIRA.Core.Utilities
{
	internal static class VersionAsText
	{
		internal static string VersionString
		{
			get
			{
				AssemblyName name = typeof(VersionAsText).Assembly.GetName();
				int major = name.Version.Major;
				int minor = name.Version.Minor;
				int build = name.Version.Build;
				int revision = name.Version.Revision;

				string version = string.Format(
					"Version {0}.{1}.{2}.{3}", major, minor, build, revision);

				string subTitle = Platform.IsDebugBuild
					? "Debug Build"
					: "Made with love in MPLS";

				return version + " - " + subTitle;
			}
		}
	}
}
