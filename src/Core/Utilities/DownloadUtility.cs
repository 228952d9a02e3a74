/*
 * Blocking HTTP downloads through one shared HttpClient; callers run them on the loading thread
 * or a task. TryDownloadFile streams the response into the file, reports progress as a status
 * line whenever the whole percentage changes (or every 64 KiB when the server sends no length),
 * and tries again up to the given number of tries, a second apart, deleting a partial file after a
 * failed try. TryDownloadString reads the whole response as text; noCache asks caches on the way
 * for a fresh copy, for values such as the build id that must be current. Failures are logged and
 * answered with false, never thrown.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace BELRIRA.Core.Utilities
{
	internal static class DownloadUtility
	{
		private const int ProgressStepUnknownLength = 64 * 1024;

		private static readonly HttpClient _Client = new HttpClient();

		internal static bool TryDownloadFile(string url, string pathFile, int tries, Action<string> onProgressChange)
		{
			for (int attempt = 1; attempt <= tries; attempt++)
			{
				try
				{
					using (HttpResponseMessage response = _Client.Send(new HttpRequestMessage(HttpMethod.Get, url), HttpCompletionOption.ResponseHeadersRead))
					{
						response.EnsureSuccessStatusCode();
						long? length = response.Content.Headers.ContentLength;
						Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(pathFile)));
						using (Stream source = response.Content.ReadAsStream())
						using (FileStream target = File.Create(pathFile))
						{
							byte[] buffer = new byte[16 * 1024];
							long done = 0, reported = -1;
							int read;
							while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
							{
								target.Write(buffer, 0, read);
								done += read;
								long step = length > 0 ? done * 100 / length.Value : done / ProgressStepUnknownLength;
								if (step != reported)
								{
									reported = step;
									onProgressChange?.Invoke(length > 0 ? $"{Path.GetFileName(pathFile)}: {step}% ({done / 1024} of {length.Value / 1024} KB)" : $"{Path.GetFileName(pathFile)}: {done / 1024} KB");
								}
							}
						}
					}
					return true;
				}
				catch (Exception e)
				{
					Tracer.Warn($"DownloadUtility: try {attempt} of {tries} for {url} failed: {e.Message}");
					if (File.Exists(pathFile))
					{
						File.Delete(pathFile);
					}
					if (attempt < tries)
					{
						Thread.Sleep(1000);
					}
				}
			}
			return false;
		}

		internal static bool TryDownloadString(string url, bool noCache, out string text)
		{
			text = null;
			try
			{
				HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
				if (noCache)
				{
					request.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
				}
				using (HttpResponseMessage response = _Client.Send(request))
				{
					response.EnsureSuccessStatusCode();
					using (StreamReader reader = new StreamReader(response.Content.ReadAsStream()))
					{
						text = reader.ReadToEnd();
					}
				}
				return true;
			}
			catch (Exception e)
			{
				Tracer.Warn($"DownloadUtility: {url} failed: {e.Message}");
				return false;
			}
		}
	}
}
