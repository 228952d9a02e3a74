/*
 * A stand-in for the game server, not the real one: a small console program that speaks the client's
 * protocol (the framing in the client's NetworkClient, the codes in OpCodes.cs, the layouts of the
 * packet classes under src/Packets) well enough for the client's own code to run against it. It keeps
 * everything in memory and answers each request from what it was sent and what it holds; it has no
 * game rules beyond that.
 *
 *   dotnet run --project stubs/GameServer -- [port] [build id, or the path of a build-id.txt]
 *
 * It listens on 127.0.0.1 only, port 46244 unless given. It accepts the one client build id it is
 * given (by default the one in the client's build output, src/bin/Debug/net10.0/build-id.txt, read at
 * each check so that a rebuilt client is accepted) and refuses every other. Lines typed while it runs: "kick NAME [REASON]" kicks that account's
 * connection (a DisconnectReason: ClientKicked unless given, ClientBanned, ServerLockdown...);
 * "access NAME LEVEL" gives the account that access level (EAccessLevel, 100 a developer) from its next login;
 * "ginvite FROM TO" has character FROM invite character TO to FROM's guild (GuildHandlers);
 * the windows' and services' lines (achieve, speedrun, msg, locmsg, sound, prompt, menu) are ServiceHandlers.Command's.
 * It asks each account to agree to KitCommunityRes/common/agreement.txt, read at each login (see LoginHandlers).
 * Ctrl+C (or SIGTERM) kicks everyone as the server shutting down and ends it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using BELRIRA.Core.Network;

namespace BELRIRA.Stubs
{
	internal static class Program
	{
		private const string DefaultBuildIDFile = "src/bin/Debug/net10.0/build-id.txt";
		private const string Resources = "KitCommunityRes";

		private static int Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 46244;
			string buildID = args.Length > 1 ? args[1] : DefaultBuildIDFile;
			using GameServer server = new GameServer(port, () => ReadBuildID(buildID), resources: Resources);
			server.Start();
			Console.WriteLine($"Stand-in game server on 127.0.0.1:{server.Port}, accepting build {ReadBuildID(buildID)} ({buildID}).");

			ManualResetEventSlim stop = new ManualResetEventSlim();
			using PosixSignalRegistration interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, context => { context.Cancel = true; stop.Set(); });
			using PosixSignalRegistration terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stop.Set(); });
			new Thread(() => ReadCommands(server)) { IsBackground = true }.Start();
			stop.Wait();
			return 0;
		}

		/// <summary>
		/// The build id given, or the one in the file given (read anew each time, so a rebuilt client
		/// is accepted); -1, which no client sends, when there is none.
		/// </summary>
		private static long ReadBuildID(string numberOrFile)
		{
			if (long.TryParse(numberOrFile, out long buildID) || (File.Exists(numberOrFile) && long.TryParse(File.ReadAllText(numberOrFile), out buildID)))
			{
				return buildID;
			}
			return -1;
		}

		private static void ReadCommands(GameServer server)
		{
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				DisconnectReason reason = DisconnectReason.ClientKicked;
				if ((words.Length == 2 || (words.Length == 3 && Enum.TryParse(words[2], true, out reason))) && words[0] == "kick")
				{
					Console.WriteLine(server.Kick(words[1], reason) ? $"Kicked {words[1]}: {reason}." : $"{words[1]} is not connected.");
				}
				else if (words.Length == 3 && words[0] == "access" && int.TryParse(words[2], out int level))
				{
					lock (server.Sync)
					{
						bool known = server.Accounts.TryGetValue(words[1], out Account account);
						if (known)
						{
							account.AccessLevel = (BELRIRA.Legacy.Assets.Constants.EAccessLevel)level;
						}
						Console.WriteLine(known ? $"{words[1]}: access level {level}." : $"No account {words[1]}.");
					}
				}
				else if (words.Length == 3 && words[0] == "ginvite")
				{
					Console.WriteLine(server.Guilds.Invite(words[1], words[2]));
				}
				else
				{
					server.Services.Command(words);
				}
			}
		}
	}
}
