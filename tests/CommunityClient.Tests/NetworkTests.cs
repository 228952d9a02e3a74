extern alias server;

using System;
using System.Buffers.Binary;
using System.Net.Sockets;
using BELRIRA.Core.Network;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Core.Utilities;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Packets;
using BELRIRA.Packets.Login;
using Xunit;
using Account = server::BELRIRA.Stubs.Account;
using GameServer = server::BELRIRA.Stubs.GameServer;

namespace CommunityClient.Tests
{
	public class NetworkTests
	{
		private static PacketReader Body(SendPacket packet) => new PacketReader(packet.Compile()[SendPacket.HeaderSize..]);

		internal static void Send(NetworkStream stream, SendPacket packet) => stream.Write(packet.Compile());

		/// <summary>
		/// Reads frames until one with the given code comes, and gives its body.
		/// </summary>
		internal static PacketReader Receive(NetworkStream stream, int code)
		{
			byte[] header = new byte[SendPacket.HeaderSize];
			while (true)
			{
				stream.ReadExactly(header);
				byte[] body = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
				stream.ReadExactly(body);
				if (BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(4)) == code)
				{
					return new PacketReader(body);
				}
			}
		}

		[Fact]
		public void Compile_PutsTheBodysLengthAndTheCodeBeforeTheBody()
		{
			Assert.Equal(new byte[] { 2, 0, 0, 0, OpCodes.CMSG_SELECT_GAME, 0, 2, 0 }, new CmsgSelectGame(2).Compile());
		}

		[Fact]
		public void Packets_ReadBackWhatTheirCounterpartsWrote()
		{
			SmsgAgreementReq agreement = new SmsgAgreementReq(Body(new CmsgAgreementAck("agreement.txt", 0xDEADBEEF, 7)));
			Assert.Equal(("agreement.txt", 0xDEADBEEFu, 7u), (agreement.Filename, agreement.CRC32, agreement.CRC32B));

			DateTime origin = new DateTime(2024, 5, 6, 7, 8, 9);
			Assert.Equal(origin, new SmsgHeartbeat(Body(new CmsgHeartbeatResponse(origin))).OriginTime);
		}

		/// <summary>
		/// Connects, passes the version check and the key exchange, and logs in as the login screen does.
		/// </summary>
		internal static (NetworkStream, SmsgLoginAck) LogIn(GameServer standIn, string name, string password, bool createAccount)
		{
			NetworkStream stream = new TcpClient("127.0.0.1", standIn.Port).GetStream();
			Send(stream, new CmsgVersion(42));
			Receive(stream, OpCodes.SMSG_VERSION_ACK);
			EncryptionInstance encryption = new EncryptionInstance();
			Send(stream, new CmsgEncryptionRequest(encryption));
			encryption.ReadSymetricKey(new SmsgEncryptionAck(Receive(stream, OpCodes.SMSG_ENCRYPTION)).Reader);
			Send(stream, new CmsgLogin(encryption, name, password, 800, 600, 1f, createAccount, new DateTime(2000, 1, 2)));
			return (stream, new SmsgLoginAck(Receive(stream, OpCodes.SMSG_LOGIN_ACK)));
		}

		[Fact]
		public void StandIn_AnswersLoginsFromTheAccountsItKeeps()
		{
			using GameServer standIn = new GameServer(0, () => 42);
			standIn.Start();

			Assert.Equal(ELoginAttemptResponseCodes.Invalid, LogIn(standIn, "alice", "secret1", false).Item2.ResponseCode);
			SmsgLoginAck created = LogIn(standIn, "alice", "secret1", true).Item2;
			Assert.Equal((ELoginAttemptResponseCodes.Success, Account.DefaultFeatures), (created.ResponseCode, created.EnabledFeatures));
			Assert.Equal(ELoginAttemptResponseCodes.InUse, LogIn(standIn, "alice", "other1", true).Item2.ResponseCode);
			Assert.Equal(ELoginAttemptResponseCodes.Invalid, LogIn(standIn, "alice", "wrong1", false).Item2.ResponseCode);
			Assert.Equal(ELoginAttemptResponseCodes.Success, LogIn(standIn, "alice", "secret1", false).Item2.ResponseCode);
		}

		[Fact]
		public void StandIn_PingsFromTheHeartbeatAndKicksAnEarlierLogin()
		{
			using GameServer standIn = new GameServer(0, () => 42, heartbeatSeconds: 0.05);
			standIn.Start();
			NetworkStream first = LogIn(standIn, "bob", "secret1", true).Item1;

			Send(first, new CmsgHeartbeatResponse(new SmsgHeartbeat(Receive(first, OpCodes.SMSG_HEARTBEAT)).OriginTime));
			Assert.InRange(new SmsgPing(Receive(first, OpCodes.SMSG_PING)).Ping, 0, 5000);

			LogIn(standIn, "bob", "secret1", false);
			Assert.Equal(DisconnectReason.MultipleLogin, new SmsgKick(Receive(first, OpCodes.SMSG_KICK)).Reason);
		}

		[Fact]
		public void StandIn_RefusesAnotherBuildThenSealsItsKeyToTheClientsKeyPair()
		{
			using GameServer standIn = new GameServer(0, () => 42);
			standIn.Start();
			using TcpClient client = new TcpClient("127.0.0.1", standIn.Port);
			NetworkStream stream = client.GetStream();

			Send(stream, new CmsgVersion(41));
			Assert.False(new SmsgVersionAck(Receive(stream, OpCodes.SMSG_VERSION_ACK)).VersionIsAcceptable);
			Send(stream, new CmsgVersion(42));
			Assert.True(new SmsgVersionAck(Receive(stream, OpCodes.SMSG_VERSION_ACK)).VersionIsAcceptable);

			EncryptionInstance encryption = new EncryptionInstance();
			Send(stream, new CmsgEncryptionRequest(encryption));
			Assert.True(encryption.ReadSymetricKey(new SmsgEncryptionAck(Receive(stream, OpCodes.SMSG_ENCRYPTION)).Reader));
		}
	}
}
