/*
 * The stand-in server's core: the listener on 127.0.0.1, the open sessions, the accounts it keeps in
 * memory, and one handler table by opcode. Each area registers its handlers in the constructor (login,
 * gallery, street and keep, boards, records, the DevKit's maps, the tavern's room and chat, the windows and services, parties, battles and challenges, guilds now; the map adds its own the same way). Handlers run one at
 * a time under Sync, whatever session they came from, so they can read and change the shared state
 * freely. A heartbeat goes every HeartbeatSeconds to each logged-in session. Given the client's
 * resource folder, it asks each account at login to agree to the agreement file there (LoginHandlers).
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BELRIRA.Core.Network;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Packets;

namespace BELRIRA.Stubs
{
	internal delegate void PacketHandler(Session session, PacketReader reader);

	internal sealed class GameServer : IDisposable
	{
		internal readonly object Sync = new object();
		/// <summary>
		/// The one client build id that the version check accepts, asked at each check.
		/// </summary>
		internal readonly Func<long> AcceptedBuildID;
		/// <summary>
		/// The client's resource folder (KitCommunityRes), where the agreement file is read; null: none asked.
		/// </summary>
		internal readonly string Resources;
		internal readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// The last mobile serial given to a character.
		/// </summary>
		internal int LastSerial;
		internal readonly ItemStore Items = new ItemStore();
		internal readonly ServiceHandlers Services;
		internal readonly GuildHandlers Guilds;
		internal readonly RecordHandlers Records;

		private readonly Dictionary<int, PacketHandler> _Handlers = new Dictionary<int, PacketHandler>();
		private readonly List<Session> _Sessions = new List<Session>();
		private readonly TcpListener _Listener;
		private readonly Timer _Heartbeat;
		private readonly TimeSpan _HeartbeatInterval;

		internal GameServer(int port, Func<long> acceptedBuildID, double heartbeatSeconds = 30, string resources = null)
		{
			AcceptedBuildID = acceptedBuildID;
			Resources = resources;
			_Listener = new TcpListener(IPAddress.Loopback, port);
			_HeartbeatInterval = TimeSpan.FromSeconds(heartbeatSeconds);
			_Heartbeat = new Timer(_ => SendHeartbeats());

			LoginHandlers.Register(this);
			GalleryHandlers.Register(this);
			KeepHandlers.Register(this);
			ItemHandlers.Register(this);
			new BoardHandlers(this);
			Records = new RecordHandlers(this);
			new DevKitHandlers(this);
			ChatHandlers.Register(this);
			DungeonHandlers.Register(this);
			Services = new ServiceHandlers(this);
			PartyHandlers.Register(this);
			CombatHandlers.Register(this);
			Guilds = new GuildHandlers(this);
		}

		internal int Port => ((IPEndPoint)_Listener.LocalEndpoint).Port;

		/// <summary>
		/// The open sessions; read under Sync.
		/// </summary>
		internal IEnumerable<Session> Sessions => _Sessions;

		internal void Register(int code, PacketHandler handler)
		{
			_Handlers[code] = handler;
		}

		internal void Start()
		{
			_Listener.Start();
			_Heartbeat.Change(_HeartbeatInterval, _HeartbeatInterval);
			new Thread(AcceptLoop) { IsBackground = true, Name = "accept" }.Start();
		}

		/// <summary>
		/// Runs the handler of the packet's code; a code without one breaks the protocol.
		/// </summary>
		internal void Dispatch(Session session, int code, PacketReader reader)
		{
			lock (Sync)
			{
				if (_Handlers.TryGetValue(code, out PacketHandler handler))
				{
					handler(session, reader);
				}
				else
				{
					Console.WriteLine($"{session}: no handler for packet {code}.");
					session.Kick(DisconnectReason.ProtocolError);
				}
			}
		}

		/// <summary>
		/// Kicks the connection logged in to this account, if any, for the reason given.
		/// </summary>
		internal bool Kick(string accountName, DisconnectReason reason = DisconnectReason.ClientKicked)
		{
			lock (Sync)
			{
				Session session = Accounts.TryGetValue(accountName, out Account account) ? account.Session : null;
				session?.Kick(reason);
				return session != null;
			}
		}

		internal void Closed(Session session)
		{
			lock (Sync)
			{
				_Sessions.Remove(session);
				if (session.InTavern)
				{
					session.Character.Place = BELRIRA.Legacy.Assets.Constants.EGameMode.NotInWorld;
				}
				ChatHandlers.LeaveTavern(session);
				session.Battle?.Leave(session);
				PartyHandlers.Closed(session);
				DungeonHandlers.Closed(session);
				if (session.Account?.Session == session)
				{
					session.Account.Session = null;
				}
			}
			Console.WriteLine($"{session}: closed.");
		}

		public void Dispose()
		{
			_Heartbeat.Dispose();
			_Listener.Stop();
			lock (Sync)
			{
				foreach (Session session in _Sessions.ToArray())
				{
					session.Kick(DisconnectReason.ServerShuttingDown);
				}
			}
		}

		private void AcceptLoop()
		{
			try
			{
				while (true)
				{
					Session session = new Session(this, _Listener.AcceptTcpClient());
					lock (Sync)
					{
						_Sessions.Add(session);
					}
					Console.WriteLine($"{session}: connected.");
					session.Start();
				}
			}
			catch (Exception x) when (x is SocketException || x is ObjectDisposedException)
			{
				// The listener was stopped.
			}
		}

		private void SendHeartbeats()
		{
			lock (Sync)
			{
				foreach (Session session in _Sessions)
				{
					if (session.State >= SessionState.LoggedIn)
					{
						SendPacket heartbeat = new SendPacket(OpCodes.SMSG_HEARTBEAT);
						heartbeat._Stream.Write(DateTime.UtcNow.Ticks);
						session.Send(heartbeat);
					}
				}
			}
		}
	}
}
