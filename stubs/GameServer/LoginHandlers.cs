/*
 * The stand-in server's answers to the login handshake and the session messages: the version check
 * against the one build id it accepts, the key exchange, login and account creation from the accounts
 * it keeps, the agreement (asked at login until the account has agreed to the file the resource folder
 * holds now: its name as the client's packs know it and both CRCs, read anew each time), the email the
 * client may send, the choice of game among those the account enables (made for it when it has one),
 * the heartbeat's round trip (answered with the ping), and the
 * client's goodbye (an instant one leaves the closing to the client, which still sends its dungeon's
 * automap after it). Each reads the packet in the layout of the client's Cmsg class of the same name
 * and answers in that of the Smsg class.
 */
using System;
using System.IO;
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.Network.IO;
using BELRIRA.Core.Network.Packets;
using BELRIRA.Legacy;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Packets;
using static BELRIRA.Core.Network.DisconnectReason;

namespace BELRIRA.Stubs
{
	internal static class LoginHandlers
	{
		/// <summary>
		/// The agreement's path in the resource folder, and its name in the client's packs.
		/// </summary>
		internal const string AgreementFile = "common/agreement.txt";

		internal static void Register(GameServer server)
		{
			server.Register(OpCodes.CMSG_VERSION, Version);
			server.Register(OpCodes.CMSG_ENCRYPTION, Encryption);
			server.Register(OpCodes.CMSG_LOGIN, Login);
			server.Register(OpCodes.CMSG_AGREEMENT_ACK, AgreementAck);
			server.Register(OpCodes.CMSG_EMAIL, Email);
			server.Register(OpCodes.CMSG_SELECT_GAME, SelectGame);
			server.Register(OpCodes.CMSG_HEARTBEAT_RESPONSE, HeartbeatResponse);
			server.Register(OpCodes.CMSG_DISCONNECT, Disconnect);
		}

		private static void Version(Session session, PacketReader reader)
		{
			long buildID = reader.ReadLong();
			bool accepted = buildID == session.Server.AcceptedBuildID();
			Console.WriteLine($"{session}: version {buildID} {(accepted ? "accepted" : "refused")}.");
			if (accepted && session.State < SessionState.VersionAccepted)
			{
				session.State = SessionState.VersionAccepted;
			}

			SendPacket ack = new SendPacket(OpCodes.SMSG_VERSION_ACK);
			ack._Stream.Write(accepted);
			session.Send(ack);
		}

		private static void Encryption(Session session, PacketReader reader)
		{
			if (!session.Require(SessionState.VersionAccepted))
			{
				return;
			}

			session.Encryption = new ServerEncryption();
			byte[] sealedKey = session.Encryption.SealKeyFor(reader.ReadBytes(reader.Read7BitInt()));
			SendPacket ack = new SendPacket(OpCodes.SMSG_ENCRYPTION);
			ack._Stream.Write7BitInt(sealedKey.Length);
			ack._Stream.Write(sealedKey);
			session.Send(ack);
			session.State = SessionState.Encrypted;
		}

		private static void Login(Session session, PacketReader reader)
		{
			if (!session.Require(SessionState.Encrypted))
			{
				return;
			}

			bool createAccount = (reader.ReadInt() & 1) != 0;
			// Screen width and height, display scale, time zone hours and minutes: not kept.
			reader.ReadUShort(); reader.ReadUShort(); reader.ReadFloat(); reader.ReadSByte(); reader.ReadSByte();
			string name = session.Encryption.Open(reader);
			string password = session.Encryption.Open(reader);
			session.Encryption.Open(reader); // the date of birth: the client checks the age

			GameServer server = session.Server;
			server.Accounts.TryGetValue(name, out Account account);
			ELoginAttemptResponseCodes response;
			if (createAccount)
			{
				response = account != null ? ELoginAttemptResponseCodes.InUse : ELoginAttemptResponseCodes.Success;
				if (account == null)
				{
					server.Accounts[name] = account = new Account(name, password);
				}
			}
			else
			{
				response = account != null && account.Password == password ? ELoginAttemptResponseCodes.Success : ELoginAttemptResponseCodes.Invalid;
			}
			Console.WriteLine($"{session}: {(createAccount ? "create" : "login")} {name}: {response}.");

			SendPacket ack = new SendPacket(OpCodes.SMSG_LOGIN_ACK);
			ack._Stream.Write((short)response);
			if (response != ELoginAttemptResponseCodes.Success)
			{
				ack._Stream.Write7BitInt(0);
				ack._Stream.Write7BitInt(0);
				ack._Stream.Write7BitInt(0);
				session.Send(ack);
				return;
			}

			if (account.Session != null && account.Session != session)
			{
				account.Session.Kick(MultipleLogin);
			}
			account.Session = session;
			session.Account = account;
			session.State = SessionState.LoggedIn;

			ack._Stream.Write7BitInt(account.Features.EnabledValue);
			ack._Stream.Write7BitInt(account.Features.BlockedValue);
			ack._Stream.Write7BitInt((int)account.AccessLevel);
			session.Send(ack);

			SendPacket features = new SendPacket(OpCodes.SMSG_FEATURES_ENABLED);
			features._Stream.Write7BitInt(account.Features.EnabledValue);
			features._Stream.Write7BitInt(account.Features.BlockedValue);
			session.Send(features);

			if (!AskAgreement(session))
			{
				OfferGames(session);
			}
		}

		/// <summary>
		/// The agreement file's name and both its CRCs, read now; null without a resource folder or file.
		/// </summary>
		private static (string, uint, uint)? Agreement(GameServer server)
		{
			string path = server.Resources == null ? null : Path.Combine(server.Resources, AgreementFile);
			if (path == null || !File.Exists(path))
			{
				return null;
			}
			byte[] bytes = File.ReadAllBytes(path);
			return (AgreementFile, CRC32.ComputeChecksum(bytes), CRC32.ComputeChecksumReverse(bytes));
		}

		/// <summary>
		/// Asks for the agreement when the account has not agreed to the one held now.
		/// </summary>
		private static bool AskAgreement(Session session)
		{
			(string, uint, uint)? agreement = Agreement(session.Server);
			if (agreement == null || session.Account.Agreed == agreement.Value)
			{
				return false;
			}
			SendPacket request = new SendPacket(OpCodes.SMSG_AGREEMENT_REQ);
			request._Stream.WriteAsciiPrefix(agreement.Value.Item1);
			request._Stream.Write(agreement.Value.Item2);
			request._Stream.Write(agreement.Value.Item3);
			session.Send(request);
			return true;
		}

		private static void AgreementAck(Session session, PacketReader reader)
		{
			if (!session.Require(SessionState.LoggedIn))
			{
				return;
			}

			session.Account.Agreed = (reader.ReadAsciiPrefix(), reader.ReadUInt(), reader.ReadUInt());
			Console.WriteLine($"{session}: agrees to {session.Account.Agreed}.");
			if (!AskAgreement(session))
			{
				OfferGames(session);
			}
		}

		private static void OfferGames(Session session)
		{
			Account account = session.Account;
			// The choice of game when the account has several; the one it has, chosen for it, when not.
			if (account.Features.EnabledGamesCount == 1)
			{
				Select(session, account.Features.GetFirstGameEnabledGameID);
				return;
			}
			SendPacket selectGame = new SendPacket(OpCodes.SMSG_SELECT_GAME_ALLOWED);
			selectGame._Stream.Write(account.Email == null);
			selectGame._Stream.Write(!account.OptInNewsletter);
			session.Send(selectGame);
		}

		private static void Email(Session session, PacketReader reader)
		{
			if (!session.Require(SessionState.LoggedIn))
			{
				return;
			}

			session.Account.Email = session.Encryption.Open(reader);
			session.Account.OptInNewsletter = reader.ReadBool();
			session.Account.OptInTesting = reader.ReadBool();
		}

		private static void SelectGame(Session session, PacketReader reader)
		{
			if (!session.Require(SessionState.LoggedIn) || AskAgreement(session))
			{
				return;
			}

			int gameID = reader.ReadUShort();
			LegacyFeatures features = session.Account.Features;
			bool allowed = gameID switch
			{
				LegacyFeatures.FeatureYserbius => features.HasYserbius,
				LegacyFeatures.FeatureTwinion => features.HasTwinion,
				LegacyFeatures.FeatureCawdor => features.HasCawdor,
				_ => false
			};
			Console.WriteLine($"{session}: game {gameID} {(allowed ? "selected" : "not enabled")}.");

			if (!allowed)
			{
				// Offer the choice again.
				SendPacket again = new SendPacket(OpCodes.SMSG_SELECT_GAME_ALLOWED);
				again._Stream.Write(session.Account.Email == null);
				again._Stream.Write(!session.Account.OptInNewsletter);
				session.Send(again);
				return;
			}

			Select(session, gameID);
		}

		private static void Select(Session session, int gameID)
		{
			session.GameID = gameID;
			session.State = SessionState.GameSelected;
			SendPacket ack = new SendPacket(OpCodes.SMSG_SELECT_GAME_ACK);
			ack._Stream.Write((ushort)gameID);
			session.Send(ack);
		}

		private static void HeartbeatResponse(Session session, PacketReader reader)
		{
			long originTicks = reader.ReadLong();
			SendPacket ping = new SendPacket(OpCodes.SMSG_PING);
			ping._Stream.Write((int)((DateTime.UtcNow.Ticks - originTicks) / TimeSpan.TicksPerMillisecond));
			session.Send(ping);
		}

		private static void Disconnect(Session session, PacketReader reader)
		{
			bool isInstant = reader.ReadShort() != 0;
			Console.WriteLine($"{session}: disconnects.");
			if (!isInstant)
			{
				session.Send(new SendPacket(OpCodes.SMSG_DISCONNECT_ACK));
				session.Close();
			}
		}
	}
}
