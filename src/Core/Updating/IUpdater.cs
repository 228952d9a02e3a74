/*
 * Updater results: 0 means Ready and the higher values stop or exit. Progress messages come with a
 * nullable progress number.
 */
using System.Collections.Concurrent;
using System.Xml.Serialization;
using BELRIRA.Core.FileSystem;

namespace BELRIRA.Core.Updating
{
	internal enum EUpdateValue
	{
		Ready = 0,
		NotMinimumVersion = 1,
		ExitImmediately = 2,
		ExitShowingQuitButton = 3
	}

	internal delegate void UpdateMessageHandler(string message, int? progress);
}
