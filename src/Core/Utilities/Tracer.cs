/*
 * Records debug, warning, error and critical messages in two places: as typed lines in one log
 * file per process, and as entries in the in-memory History list. The log file is named from the
 * local time of the first message, its folder is created on demand, and write failures are
 * ignored. The exception and UI-hang helpers build a UTC-stamped file name on every call. Critical
 * also writes its stack trace to an exception file, shows a message box, and throws if a second
 * Critical arrives before the first finishes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using BELRIRA.Assets;
using BELRIRA.Core.UI.Controls;

namespace BELRIRA.Core.Utilities
{
	internal static class Tracer
	{
		public class TracerMessage
		{
			internal readonly string EMessageType;

			internal readonly string Message;

			internal TracerMessage(string type, string message)
			{
				EMessageType = type;
				Message = message;
			}
		}

		internal static readonly List<TracerMessage> History = new();

		/// <summary>
		/// This stays null until the first Log call. After that, every later message in the process
		/// goes to the same file.
		/// </summary>
		private static string _LogFilename = null;

		private static readonly object _Lock = new();

		private static void Log(string msgType, string text)
		{
			// The lock makes sure the file name is set only once and keeps appends from different
			// threads apart.
			lock (_Lock)
			{
				if (_LogFilename == null)
				{
					_LogFilename = Path.Combine(
						Platform.PathLocalLogs,
						"log-" + DateTime.Now.ToString(Html.DateTimeyyyyMMddHHmmss) + ".txt");

					if (!Directory.Exists(Platform.PathLocalLogs))
					{
						Directory.CreateDirectory(Platform.PathLocalLogs);
					}
				}

				try
				{
					using (StreamWriter writer = File.AppendText(_LogFilename))
					{
						writer.WriteLine(msgType + ": " + text);

						return;
					}
				}
				catch
				{
				}
			}
		}

		private static readonly object _ExceptionLock = new();

		public static void LogToExceptionFile(string text)
		{
			lock (_ExceptionLock)
			{
				// The name has one-second resolution, so two calls within the same second append
				// to the same file.
				string exPath = Path.Combine(
					Platform.PathLocalLogs,
					"trace-exception-" + DateTime.UtcNow.ToString(Html.DateTimeyyyyMMddHHmmss) + ".txt");

				if (!Directory.Exists(Platform.PathLocalLogs))
				{
					Directory.CreateDirectory(Platform.PathLocalLogs);
				}

				File.AppendAllText(exPath, text != null ? text : "");
			}
		}

		public static void LogToPerformanceFile(string text)
		{
			// This shares _ExceptionLock with LogToExceptionFile, so exception and hang writes run
			// one at a time.
			lock (_ExceptionLock)
			{
				string exPath = Path.Combine(
					Platform.PathLocalLogs,
					"trace-ui-hang-" + DateTime.UtcNow.ToString(Html.DateTimeyyyyMMddHHmmss) + ".txt");

				if (!Directory.Exists(Platform.PathLocalLogs))
				{
					Directory.CreateDirectory(Platform.PathLocalLogs);
				}

				File.AppendAllText(exPath, text != null ? text : "");
			}
		}

		internal static void Debug(string text)
		{
			Log("Debug", text);

			lock (_Lock)
			{
				History.Add(new TracerMessage("Debug", text));
			}
		}

		internal static void Warn(string text)
		{
			Log("Warning", text);

			lock (_Lock)
			{
				History.Add(new TracerMessage("Warning", text));
			}
		}

		internal static void Error(string text)
		{
			Log("Error", text);

			lock (_Lock)
			{
				History.Add(new TracerMessage("Error", text));
			}
		}

		private static bool _InCriticalError = false;

		private static string _InCriticalErrorText = string.Empty;

		internal static void Critical(string text)
		{
			// Capture the stack trace
			StackTrace stack = new();
			string sstack = stack.ToString();

			// This catches a Critical that arrives before the previous one reaches the reset at
			// the end. The thrown message carries both texts.
			if (_InCriticalError == true)
			{
				throw new Exception(
					"Double Critical error, unable to proceed: " + text + "\n\n" +
					"Underlying error: " + _InCriticalErrorText);
			}
			else
			{
				_InCriticalError = true;
				// The error message to display in the exception
				_InCriticalErrorText = text;

				// The stack trace captured above is written with the text, so the exception file
				// shows where Critical was called.
				LogToExceptionFile(text + "\n" + sstack);
			}

			Log("Critical", text);

			lock (_Lock)
			{
				History.Add(new TracerMessage("Critical", text));
			}

			Msgbox.Show(text);

			// The flag is cleared only after Msgbox.Show returns, so any Critical before that
			// point takes the throwing branch.
			_InCriticalError = false;
		}
	}
}
