/*
 * The client's connection to the game server: one TCP connection, a thread that reads packets off it,
 * and a queue that Slice empties on the game thread, so every handler and every EventSink event
 * (connection success or failure, disconnect) runs where the game's modes and views live.
 *
 * Framing, the same for every packet in both directions:
 *   int32  (little-endian) length N of the body, 0 <= N <= MaxBodySize
 *   uint16 (little-endian) the packet's code (OpCodes); bit 15 (SendPacket.CompressedFlag) set
 *          means the body is compressed
 *   N bytes the body, the packet's fields as SendPacket's writer puts them and PacketReader reads them
 * A compressed body is Deflate's prefixed layout (the inflated size as a 7-bit int, the deflated size
 * as a 7-bit int, then the deflate bytes of one stream) and is inflated before the packet is built.
 * Only a server compresses, and the client accepts a compressed body only while IsDecompressionEnabled
 * is set; one that comes otherwise, a length out of range, or a closed socket ends the connection.
 *
 * Handlers are registered by code with the owner that registered them: the packet class's constructor
 * taking a PacketReader builds the packet, then the handler gets it. A packet whose code has no handler
 * is skipped. Disconnect(informServer, reason) first raises EventSink.BeforeDisconnect when the server
 * is to be told (while the socket is still open), closes the connection, then raises
 * EventSink.Disconnect as planned; a connection the server or the network ends raises it unplanned
 * with ConnectionBroken. Packets still queued from a closed connection are dropped.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using BELRIRA.Core.IO.Compression;
using BELRIRA.Core.Network;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Utilities;

namespace BELRIRA.Core
{
	internal class NetworkClient
	{
		/// <summary>
		/// Largest body a frame may announce (16 MiB); a longer one is taken for a broken stream.
		/// </summary>
		internal const int MaxBodySize = 16 * 1024 * 1024;

		private const int ConnectTimeoutMilliseconds = 10000;

		private sealed class Handler
		{
			internal object Owner;
			internal Func<PacketReader, IRecvPacket> Create;
			internal Action<IRecvPacket> Receive;
		}

		private readonly Dictionary<int, Handler> _Handlers = new Dictionary<int, Handler>();
		private readonly Queue<Action> _Received = new Queue<Action>();
		private readonly object _SendLock = new object();
		private readonly object _ConnectionLock = new object();
		private TcpClient _Client;
		private NetworkStream _Stream;

		/// <summary>
		/// Counts connections, so that what a closed connection's reader still queues is dropped.
		/// </summary>
		private int _Connection;

		internal EncryptionInstance Encryption { get; private set; }

		internal bool IsDecompressionEnabled { get; set; }

		internal bool IsConnected => _Stream != null;

		/// <summary>
		/// Connects to the server, closing any earlier connection. The outcome is raised on the game
		/// thread by the next Slice: EventSink.ConnectionSuccess or EventSink.ConnectionFailure.
		/// </summary>
		internal void Connect(string ip, int port)
		{
			Close();

			TcpClient client = new TcpClient { NoDelay = true };
			try
			{
				if (!client.ConnectAsync(ip, port).Wait(ConnectTimeoutMilliseconds))
				{
					throw new TimeoutException($"No answer from {ip}:{port}.");
				}
			}
			catch (Exception x) when (x is AggregateException || x is SocketException || x is TimeoutException)
			{
				client.Dispose();
				Tracer.Warn($"Connection to {ip}:{port} failed: {x.GetBaseException().Message}");
				Queue(EventSink.InvokeConnectionFailure);
				return;
			}

			NetworkStream stream = client.GetStream();
			int connection;
			lock (_ConnectionLock)
			{
				connection = ++_Connection;
				_Client = client;
				_Stream = stream;
				IsDecompressionEnabled = false;
			}

			new Thread(() => ReceiveLoop(stream, connection)) { IsBackground = true, Name = "NetworkClient receive" }.Start();
			Queue(EventSink.InvokeConnectionSuccess);
		}

		/// <summary>
		/// Makes the key pair that the encryption request sends.
		/// </summary>
		internal void GenerateEncryptionClient()
		{
			Encryption = new EncryptionInstance();
		}

		/// <summary>
		/// Hands each packet of this code, built by T's PacketReader constructor, to onReceive. A later
		/// registration of the same code replaces this one.
		/// </summary>
		internal void Register<T>(object owner, int id, Action<T> onReceive) where T : IRecvPacket
		{
			ConstructorInfo constructor = typeof(T).GetConstructor(
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(PacketReader) }, null)
				?? throw new ArgumentException($"{typeof(T).Name} has no constructor taking a PacketReader.");

			lock (_Handlers)
			{
				_Handlers[id] = new Handler
				{
					Owner = owner,
					Create = reader => (IRecvPacket)constructor.Invoke(new object[] { reader }),
					Receive = packet => onReceive((T)packet)
				};
			}
		}

		/// <summary>
		/// Removes every handler the owner registered.
		/// </summary>
		internal void Unregister(object owner)
		{
			lock (_Handlers)
			{
				foreach (KeyValuePair<int, Handler> pair in new List<KeyValuePair<int, Handler>>(_Handlers))
				{
					if (pair.Value.Owner == owner)
					{
						_Handlers.Remove(pair.Key);
					}
				}
			}
		}

		/// <summary>
		/// Removes the handler of this code.
		/// </summary>
		internal void Unregister(int id)
		{
			lock (_Handlers)
			{
				_Handlers.Remove(id);
			}
		}

		/// <summary>
		/// Sends the packet's frame; without a connection it is dropped. A failed write ends the
		/// connection as broken.
		/// </summary>
		internal void Send(ISendPacket packet)
		{
			int connection = _Connection;
			NetworkStream stream = _Stream;
			if (stream == null)
			{
				return;
			}

			if (Settings.LogPackets)
			{
				Tracer.Debug($"[Send] {packet.Name} ({packet.Length} bytes)");
			}

			try
			{
				lock (_SendLock)
				{
					stream.Write(packet.Compile());
				}
			}
			catch (Exception x) when (x is IOException || x is ObjectDisposedException)
			{
				QueueConnectionLost(connection);
			}
		}

		/// <summary>
		/// Called every frame by the kernel: runs, on the game thread, what arrived since the last call.
		/// </summary>
		internal void Slice()
		{
			while (true)
			{
				Action next;
				lock (_Received)
				{
					if (_Received.Count == 0)
					{
						return;
					}
					next = _Received.Dequeue();
				}
				next();
			}
		}

		/// <summary>
		/// Ends the connection. With informServer, EventSink.BeforeDisconnect runs first so that its
		/// handlers can still send; EventSink.Disconnect follows as a planned disconnect.
		/// </summary>
		internal void Disconnect(bool informServer, DisconnectReason reason)
		{
			if (!IsConnected)
			{
				return;
			}

			if (informServer)
			{
				EventSink.InvokeBeforeDisconnect();
			}

			Close();
			EventSink.InvokeDisconnect(true, reason);
		}

		private void Close()
		{
			lock (_ConnectionLock)
			{
				_Connection++;
				_Stream = null;
				_Client?.Dispose();
				_Client = null;
			}
		}

		private void Queue(Action action)
		{
			lock (_Received)
			{
				_Received.Enqueue(action);
			}
		}

		private void QueueConnectionLost(int connection)
		{
			Queue(() =>
			{
				if (connection != _Connection)
				{
					return;
				}

				Tracer.Debug("Connection to the server lost.");
				Close();
				EventSink.InvokeDisconnect(false, DisconnectReason.ConnectionBroken);
			});
		}

		private void ReceiveLoop(NetworkStream stream, int connection)
		{
			byte[] header = new byte[SendPacket.HeaderSize];
			try
			{
				while (true)
				{
					stream.ReadExactly(header);
					int length = BinaryPrimitives.ReadInt32LittleEndian(header);
					int code = BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(4));
					if (length < 0 || length > MaxBodySize)
					{
						throw new InvalidDataException($"Frame length {length} out of range.");
					}

					byte[] body = new byte[length];
					stream.ReadExactly(body);
					Queue(() => Receive(connection, code, body));
				}
			}
			catch (Exception x) when (x is IOException || x is ObjectDisposedException || x is InvalidDataException)
			{
				QueueConnectionLost(connection);
			}
		}

		/// <summary>
		/// Builds one received packet and hands it to its handler (game thread).
		/// </summary>
		private void Receive(int connection, int code, byte[] body)
		{
			if (connection != _Connection)
			{
				return;
			}

			if ((code & SendPacket.CompressedFlag) != 0)
			{
				if (!IsDecompressionEnabled)
				{
					Tracer.Warn($"Compressed packet {code & ~SendPacket.CompressedFlag} while decompression is off.");
					Disconnect(true, DisconnectReason.ProtocolError);
					return;
				}

				code &= ~SendPacket.CompressedFlag;
				using (PacketReader compressed = new PacketReader(body))
				{
					body = Deflate.ReadCompressedDataPrefixed(compressed);
				}
			}

			Handler handler;
			lock (_Handlers)
			{
				_Handlers.TryGetValue(code, out handler);
			}

			if (handler == null)
			{
				Tracer.Debug($"[Recv] no handler for packet {code} ({body.Length} bytes)");
				return;
			}

			IRecvPacket packet = handler.Create(new PacketReader(body));
			if (Settings.LogPackets)
			{
				Tracer.Debug($"[Recv] {packet.Name} ({body.Length} bytes)");
			}
			handler.Receive(packet);
		}
	}
}
