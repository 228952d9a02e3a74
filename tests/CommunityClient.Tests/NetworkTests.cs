/*
 * Speaks the wire protocol by hand and drives the client's own handlers. Send writes a compiled
 * packet, and Receive reads length-and-code frames, dropping any whose code was not asked for.
 * LogIn runs version, key exchange and login on a raw stream; ModesTests, PartyTests and
 * ServiceTests build on these three. ClientSession instead swaps the static EventSink hooks for
 * handlers that send each next login step, and puts the saved hooks back on Dispose. The facts
 * check the frame layout, a login through the client, a refused version, and a compressed body
 * read with decompression on and off.
 */
extern alias server;

using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BELRIRA;
using BELRIRA.Core.IO;
using BELRIRA.Core.IO.Compression;
using BELRIRA.Core.Network;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Utilities;
using BELRIRA.Legacy;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client;
using BELRIRA.Packets;
using BELRIRA.Packets.Login;
using Xunit;
using Account = server::BELRIRA.Stubs.Account;
using GameServer = server::BELRIRA.Stubs.GameServer;

namespace CommunityClient.Tests
{
	// In the kernel's collection: the client's handlers log (Tracer), which needs SDL and Platform set
	// up as the entry point does, and the kernel's fixture has started it.
	[Collection("Kernel")]
	public class NetworkTests
	{
		/// <summary>
		/// Compile gives the header followed by the body, as the layout test below shows, so the
		/// whole frame goes out in a single Write.
		/// </summary>
		internal static void Send(NetworkStream stream, SendPacket packet) => stream.Write(packet.Compile());

		/// <summary>
		/// Reads frames until one with the given code comes, and gives its body.
		/// </summary>
		internal static PacketReader Receive(NetworkStream stream, int code) => Receive(stream, out _, code);

		/// <summary>
		/// Reads frames until one with one of the codes comes, and gives its code and body.
		/// </summary>
		internal static PacketReader Receive(NetworkStream stream, out int received, params int[] codes)
		{
			// The header buffer is reused for every frame. Its first four bytes are the body
			// length, little-endian, and the code follows at offset 4; the compile test shows a
			// six-byte header ahead of a two-byte body.
			byte[] header = new byte[SendPacket.HeaderSize];
			// Frames with other codes are read to their end and dropped, which keeps the stream
			// aligned on frame boundaries. If the wanted code never comes, ReadExactly blocks, or
			// throws EndOfStreamException once the peer closes.
			while (true)
			{
				stream.ReadExactly(header);
				// The body is sized from the length field, so 2, 0, 0, 0 gives a two-byte body.
				byte[] body = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
				stream.ReadExactly(body);
				// The received code is set for every frame read, so on return it holds the code
				// that matched, letting a caller that passed several codes tell them apart.
				received = BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(4));
				if (Array.IndexOf(codes, received) >= 0)
				{
					// Only the body reaches the reader; the header has already been consumed.
					return new PacketReader(body);
				}
			}
		}

		[Fact]
		public void Compile_PutsTheBodysLengthAndTheCodeBeforeTheBody()
		{
			// The frame traced: 2, 0, 0, 0 is a body length of 2, then the code's two bytes (its
			// high byte 0), then the body 2, 0, which is the game ID 2 written in two
			// little-endian bytes.
			Assert.Equal(new byte[] { 2, 0, 0, 0, OpCodes.CMSG_SELECT_GAME, 0, 2, 0 }, new CmsgSelectGame(2).Compile());
		}

		/// <summary>
		/// Connects, passes the version check and the key exchange, and logs in as the login screen does.
		/// </summary>
		internal static (NetworkStream, SmsgLoginAck) LogIn(GameServer standIn, string name, string password, bool createAccount)
		{
			// Each step below waits for its ack before the next is sent, in the same order
			// ClientSession follows: version, then key request, then login.
			NetworkStream stream = new TcpClient("127.0.0.1", standIn.Port).GetStream();
			Send(stream, new CmsgVersion(42));
			Receive(stream, OpCodes.SMSG_VERSION_ACK);
			// The instance sends its request in the key request, and after ReadSymmetricKey it
			// holds the key that CmsgLogin encrypts the credentials with.
			EncryptionInstance encryption = new EncryptionInstance();
			Send(stream, new CmsgEncryptionRequest(encryption));
			encryption.ReadSymmetricKey(new SmsgEncryptionAck(Receive(stream, OpCodes.SMSG_ENCRYPTION)).Reader);
			// The arguments after the password match the ones ClientSession sends, so both login
			// paths send the same login.
			Send(stream, new CmsgLogin(encryption, name, password, 800, 600, 1f, createAccount, new DateTime(2000, 1, 2)));
			// The stream comes back with the ack, so callers go on in the same logged-in session.
			return (stream, new SmsgLoginAck(Receive(stream, OpCodes.SMSG_LOGIN_ACK)));
		}

		/// <summary>
		/// The client's own ClientPacketHandlers, with no window: it connects, and at each EventSink step
		/// sends what ModeLogin sends (the version, the key request, the encrypted login), while Until pumps
		/// Slice as the game loop does. The steps' events are the session's alone while it lasts.
		/// </summary>
		internal sealed class ClientSession : IDisposable
		{
			internal readonly ClientPacketHandlers Client = new ClientPacketHandlers();
			/// <summary>
			/// Each of these stays null or false until its event fires, and Until polls them to
			/// know when a step has happened.
			/// </summary>
			internal bool? VersionAccepted;
			internal ELoginAttemptResponseCodes? Response;
			internal LegacyFeatures Features;
			internal (string, uint, uint)? Agreement;
			internal bool SelectGameAllowed;
			internal DisconnectReason? Disconnected;
			/// <summary>
			/// Captured at field initialization, before the constructor replaces the static hooks.
			/// Dispose writes them back, so the handlers of the fixture or of an outer session
			/// return once this one ends.
			/// </summary>
			private readonly (Action, Action<bool>, Action<IReader>, LoginAcknowledgedHandler, Action<string, uint, uint>, SelectGameAllowedHandler, EventSink.DisconnectedEventHandler) _Saved =
				(EventSink.ConnectionSuccess, EventSink.ConnectionVersionAcknowledged, EventSink.ConnectionEncryptionAcknowledged, EventSink.LoginAcknowledged, EventSink.AgreementRequirement, EventSink.SelectGameAllowed, EventSink.Disconnect);

			internal ClientSession(int port, long buildID, string name, string password, bool createAccount)
			{
				// Each hook sends the next step: connecting sends the version, an accepted version
				// sends the key request, and the key ack sends the login.
				EventSink.ConnectionSuccess = () => Client.Send(new CmsgVersion(buildID));
				EventSink.ConnectionVersionAcknowledged = accepted =>
				{
					VersionAccepted = accepted;
					// A refused version stops the chain here, so no login goes out and Response
					// stays null, as the refused-version fact checks.
					if (accepted)
					{
						Client.GenerateEncryptionClient();
						Client.Send(new CmsgEncryptionRequest(Client.Encryption));
					}
				};
				EventSink.ConnectionEncryptionAcknowledged = reader =>
				{
					Assert.True(Client.Encryption.ReadSymmetricKey(reader));
					Client.Send(new CmsgLogin(Client.Encryption, name, password, 800, 600, 1f, createAccount, new DateTime(2000, 1, 2)));
				};
				// The features are stored beside the code; ClientLogIn reports their EnabledValue.
				EventSink.LoginAcknowledged = (code, features) => (Response, Features) = (code, features);
				EventSink.AgreementRequirement = (file, crc32, crc32b) => Agreement = (file, crc32, crc32b);
				EventSink.SelectGameAllowed = () => SelectGameAllowed = true;
				// Only the reason is kept; the planned flag is dropped.
				EventSink.Disconnect = (planned, reason) => Disconnected = reason;
				// The hooks are all set before Connect, so the connection's first event already
				// finds the session's handler.
				Client.Initialize();
				Client.Connect("127.0.0.1", port);
			}

			/// <summary>
			/// Runs at most 400 passes with a 25 ms sleep each, about ten seconds. Each Slice
			/// handles what has arrived and raises the hooks above; the final assert fails the test
			/// if the condition never came true.
			/// </summary>
			internal void Until(Func<bool> condition)
			{
				for (int i = 0; i < 400 && !condition(); i++)
				{
					Client.Slice();
					Thread.Sleep(25);
				}
				Assert.True(condition());
			}

			public void Dispose()
			{
				// The disconnect comes before the hooks are restored, so the events it raises
				// still reach this session's handlers.
				Client.Disconnect(DisconnectReason.ClientDisconnectOK);
				(EventSink.ConnectionSuccess, EventSink.ConnectionVersionAcknowledged, EventSink.ConnectionEncryptionAcknowledged, EventSink.LoginAcknowledged, EventSink.AgreementRequirement, EventSink.SelectGameAllowed, EventSink.Disconnect) = _Saved;
			}
		}

		/// <summary>
		/// Returns the response code and the features' enabled value; features that never arrived
		/// give null.
		/// </summary>
		private static (ELoginAttemptResponseCodes?, int?) ClientLogIn(GameServer standIn, string name, string password, bool createAccount)
		{
			using ClientSession session = new ClientSession(standIn.Port, 42, name, password, createAccount);
			// Any login answer ends the wait, whether success or failure.
			session.Until(() => session.Response != null);
			return (session.Response, session.Features?.EnabledValue);
		}

		[Fact]
		public void Client_LogsInThroughVersionAndKeyExchangeWithTheFeaturesTheStandInHolds()
		{
			using GameServer standIn = new GameServer(0, () => 42);
			standIn.Start();

			// A newly created account on the server holds Account.DefaultFeatures, and the client
			// must report exactly that value.
			Assert.Equal((ELoginAttemptResponseCodes.Success, Account.DefaultFeatures), ClientLogIn(standIn, "alice", "secret1", true));
		}

		[Fact]
		public void Client_ARefusedVersionRaisesTheVersionAckFalsePath()
		{
			using GameServer standIn = new GameServer(0, () => 42);
			standIn.Start();
			using ClientSession session = new ClientSession(standIn.Port, 41, "alice", "secret1", true);

			// The server was built with 42 and this session sends 41, so the version ack comes
			// back false.
			session.Until(() => session.VersionAccepted != null);
			Assert.False(session.VersionAccepted);
			Assert.Null(session.Response);
		}

		[Fact]
		public void Client_InflatesACompressedBodyOnlyWhileDecompressionIsEnabled()
		{
			// A bare listener lets the test write raw frames to the client; port 0 lets the system
			// choose a free one.
			TcpListener server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			using ClientSession session = new ClientSession(((IPEndPoint)server.LocalEndpoint).Port, 42, "alice", "secret1", false);
			using TcpClient connection = server.AcceptTcpClient();
			// Stopping the listener after its one accept leaves the accepted connection open.
			server.Stop();
			// The compressed flag is ORed into the code, and the body is the Deflate-prefixed form
			// of 1234's four bytes in this machine's byte order.
			SendPacket ping = new SendPacket(OpCodes.SMSG_PING | SendPacket.CompressedFlag);
			Deflate.WriteCompressedDataPrefixed(ping._Stream, BitConverter.GetBytes(1234), false);

			// With decompression on, the client inflates the body and reads its ping of 1234.
			session.Client.IsDecompressionEnabled = true;
			Send(connection.GetStream(), ping);
			session.Until(() => session.Client.Ping == 1234);

			// The same flagged frame with decompression off ends the connection with
			// ProtocolError.
			session.Client.IsDecompressionEnabled = false;
			Send(connection.GetStream(), ping);
			session.Until(() => session.Disconnected == DisconnectReason.ProtocolError);
		}
	}
}
