/*
 * One client connection to the stand-in server: reads its frames (the client's framing: the body's
 * length as an int32, the code as a uint16, the body, all little-endian) on a thread of its own and
 * hands each to the server's handler table, sends frames back built with the client's SendPacket, and
 * holds what the handshake has settled: the state reached, the session's key, the account logged in,
 * the game chosen, the character playing, whether it is in the tavern, its party and battle.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using BELRIRA.Core.Network;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Packets;

namespace BELRIRA.Stubs
{
	internal sealed class Session
	{
		private const int MaxBodySize = 1024 * 1024;
		private static int _Count;

		internal readonly GameServer Server;
		internal SessionState State = SessionState.Connected;
		internal ServerEncryption Encryption;
		internal Account Account;
		internal int GameID;
		internal Character Character;
		/// <summary>
		/// In the tavern's room (ChatHandlers).
		/// </summary>
		internal bool InTavern;
		/// <summary>
		/// The party's members, leader first, shared by them all; null when alone (PartyHandlers). Who
		/// asked this session's player what it has still to answer, by the code that asked it (a party
		/// request, a challenge); the battle it fights (CombatHandlers).
		/// </summary>
		internal List<Session> Party;
		internal readonly Dictionary<int, Session> AskedBy = new Dictionary<int, Session>();
		internal Battle Battle;

		private readonly int _ID = Interlocked.Increment(ref _Count);
		private readonly TcpClient _Client;
		private readonly NetworkStream _Stream;
		private readonly object _SendLock = new object();
		private bool _Kicked;

		internal Session(GameServer server, TcpClient client)
		{
			Server = server;
			_Client = client;
			_Stream = client.GetStream();
		}

		internal void Start()
		{
			new Thread(ReceiveLoop) { IsBackground = true, Name = ToString() }.Start();
		}

		internal void Send(SendPacket packet)
		{
			try
			{
				lock (_SendLock)
				{
					_Stream.Write(packet.Compile());
				}
			}
			catch (Exception x) when (x is IOException || x is ObjectDisposedException)
			{
				Close();
			}
		}

		/// <summary>
		/// Tells the client why it is dropped and stops sending; what it still sends is ignored until
		/// it closes the connection.
		/// </summary>
		internal void Kick(DisconnectReason reason)
		{
			Console.WriteLine($"{this}: kicked, {reason}.");
			SendPacket kick = new SendPacket(OpCodes.SMSG_KICK);
			kick._Stream.Write((short)reason);
			Send(kick);
			_Kicked = true;
			try
			{
				_Client.Client?.Shutdown(SocketShutdown.Send);
			}
			catch (Exception x) when (x is SocketException || x is ObjectDisposedException)
			{
			}
		}

		internal void Close()
		{
			_Client.Dispose();
		}

		/// <summary>
		/// True when the handshake has reached the state; otherwise the client broke the protocol and
		/// is kicked.
		/// </summary>
		internal bool Require(SessionState state)
		{
			if (State >= state)
			{
				return true;
			}
			Kick(DisconnectReason.ProtocolError);
			return false;
		}

		/// <summary>
		/// True when a character is playing; otherwise the client broke the protocol and is kicked.
		/// </summary>
		internal bool RequireCharacter()
		{
			if (Character != null)
			{
				return true;
			}
			Kick(DisconnectReason.ProtocolError);
			return false;
		}

		public override string ToString() => Account == null ? $"#{_ID}" : $"#{_ID} {Account.Name}";

		private void ReceiveLoop()
		{
			byte[] header = new byte[SendPacket.HeaderSize];
			try
			{
				while (true)
				{
					_Stream.ReadExactly(header);
					int length = BinaryPrimitives.ReadInt32LittleEndian(header);
					int code = BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(4));
					if (length < 0 || length > MaxBodySize || (code & SendPacket.CompressedFlag) != 0)
					{
						Kick(DisconnectReason.ProtocolError);
						return;
					}

					byte[] body = new byte[length];
					_Stream.ReadExactly(body);
					if (!_Kicked)
					{
						Server.Dispatch(this, code, new PacketReader(body));
					}
				}
			}
			catch (Exception x) when (x is IOException || x is ObjectDisposedException || x is CryptographicException)
			{
				// The client closed the connection, Close did, or a body was short or would not decrypt.
			}
			finally
			{
				Close();
				Server.Closed(this);
			}
		}
	}
}
