extern alias server;

/*
 * The rules the choice of game and the gallery rest on: the games the last login's features enable
 * (and the DevKit for developers only), and the gallery as the client sends and reads it: a creation
 * done, the list showing each character in its slot (GenericPlayer's deserialization), a delete
 * answered with the list anew, the world entered with the character chosen.
 */
using System.Net.Sockets;
using BELRIRA;
using BELRIRA.Legacy;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Client.Modes;
using BELRIRA.Legacy.Client.Modes.CharEdit.Data;
using BELRIRA.Legacy.Entities.Yserbius;
using BELRIRA.Packets;
using BELRIRA.Packets.Gallery;
using BELRIRA.Packets.Login;
using Xunit;
using GameServer = server::BELRIRA.Stubs.GameServer;

namespace CommunityClient.Tests
{
	public class ModesTests
	{
		[Fact]
		public void SelectGame_OffersTheGamesTheLoginEnabledAndNotBlockedAndTheDevKitToDevelopers()
		{
			var features = new LegacyFeatures(LegacyFeatures.FeatureYserbius | LegacyFeatures.FeatureTwinion);
			features.BlockFeatures(LegacyFeatures.FeatureTwinion);
			features.AddAccessLevel(EAccessLevel.Representative);
			CoreBusServices.Register(features, true);
			var mode = new ModeSelectGame();

			Assert.Equal((true, false, false), (mode.AllowsYserbius, mode.AllowsTwinion, mode.AllowsDevKit));

			// A later login in the same run (after a log out) brings its account's own features.
			var login = new ModeLogin();
			var developer = new LegacyFeatures(LegacyFeatures.FeatureTwinion);
			developer.AddAccessLevel(EAccessLevel.Developer);
			EventSink.InvokeLoginAcknowledged(ELoginAttemptResponseCodes.Success, developer);
			login.Dispose();
			Assert.Equal((false, true, true), (mode.AllowsYserbius, mode.AllowsTwinion, mode.AllowsDevKit));
		}

		internal static CmsgGalleryCreate Create(int slot, string name) =>
			new CmsgGalleryCreate(slot, name, "the Bold", ECharacterRace.Elf, ECharacterClass.Ranger, ECharacterAlignment.Chaos,
				new byte[] { 1, 0, 0, 0 }, new ushort[9], new System.Collections.Generic.List<PointAllocation>(), new System.Collections.Generic.List<PointAllocation>());

		private static CreateCharResponse Created(NetworkStream stream, CmsgGalleryCreate packet)
		{
			NetworkTests.Send(stream, packet);
			return new SmsgGalleryCreateCharacterAck(NetworkTests.Receive(stream, OpCodes.SMSG_GALLERY_CREATE_CHARACTER_ACK)).Reason;
		}

		[Fact]
		public void Gallery_CreateListDeleteAndEnterTheWorld()
		{
			using GameServer standIn = new GameServer(0, () => 42);
			standIn.Start();
			NetworkStream stream = NetworkTests.LogIn(standIn, "carol", "secret1", true).Item1;
			NetworkTests.Send(stream, new CmsgSelectGame(GameIDs.Yserbius));
			NetworkTests.Receive(stream, OpCodes.SMSG_SELECT_GAME_ACK);

			Assert.Equal(CreateCharResponse.Success, Created(stream, Create(2, "Ayla")));
			Assert.Equal(CreateCharResponse.Success, Created(stream, Create(4, "Borin")));

			NetworkTests.Send(stream, new CmsgGalleryList());
			var list = new SmsgGalleryListAck(NetworkTests.Receive(stream, OpCodes.SMSG_GALLERY_LIST_ACK));
			var ayla = Assert.IsType<YsPlayer>(list.Players[2]);
			Assert.Equal((GameIDs.Yserbius, 6, "Ayla", ECharacterClass.Ranger, ECharacterRace.Elf), (list.GameID, list.SlotCount, ayla.Name, ayla.Class, ayla.Race));
			Assert.Null(list.Players[3]);

			Serial borin = list.Players[4].Serial;
			NetworkTests.Send(stream, new CmsgGalleryDelete(borin));
			list = new SmsgGalleryListAck(NetworkTests.Receive(stream, OpCodes.SMSG_GALLERY_LIST_ACK));
			Assert.Equal(("Ayla", null), (list.Players[2]?.Name, list.Players[4]));

			NetworkTests.Send(stream, new CmsgGalleryChoose(ayla.Serial));
			var enter = new SmsgGalleryChooseCharAck(NetworkTests.Receive(stream, OpCodes.SMSG_GALLERY_CHOOSE_CHAR_ACK));
			Assert.Equal((ayla.Serial, GameIDs.Yserbius), (enter.Serial, enter.GameID));
		}
	}
}
