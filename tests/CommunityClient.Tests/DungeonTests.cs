extern alias server;

/*
 * The dungeon's jobs as the client's packets read them from the stand-in: each entrance's map with
 * the player on its start tile, a move and a turn answered, a wall denied, the exit tile's way back to
 * the street, the automap the client sends as it disconnects given back on the next entry, and a
 * skill or spell used or refused by the rules.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using BELRIRA;
using BELRIRA.Assets.Maps;
using BELRIRA.Core.IO.Compression;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Assets.Maps;
using BELRIRA.Legacy.Client.Modes.CharEdit.Data;
using BELRIRA.Legacy.Client.Modes.Dungeon.Data;
using BELRIRA.Packets;
using BELRIRA.Packets.Dungeon;
using BELRIRA.Packets.Gallery;
using BELRIRA.Packets.Login;
using BELRIRA.Core;
using BELRIRA.Core.Data.ContextMenus;
using BELRIRA.Core.Input;
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.UI.Interfaces;
using BELRIRA.Legacy.Client.Modes.DevKit;
using BELRIRA.Legacy.Client.Modes.Dungeon;
using BELRIRA.Legacy.Client.Modes.Loading;
using BELRIRA.Legacy.Client.UI.Cursors;
using BELRIRA.Tests;
using Microsoft.Xna.Framework.Input;
using Xunit;
using GameServer = server::BELRIRA.Stubs.GameServer;

namespace CommunityClient.Tests
{
	public class DungeonTests
	{
		private static NetworkStream Play(GameServer standIn) =>
			PartyTests.Play(standIn, "Ayla", new List<PointAllocation> { new PointAllocation(TwIndexes.SPELL_HEAL, 0) { PtsAllocated = 1 } }).Item1;

		/// <summary>
		/// Enters by the entrance, and gives the map after the view of the start tile has come.
		/// </summary>
		internal static SmsgDungeonMap Enter(NetworkStream stream, EGameMode entrance)
		{
			NetworkTests.Send(stream, new CmsgChangeLocation(entrance));
			SmsgDungeonMap map = new SmsgDungeonMap(NetworkTests.Receive(stream, OpCodes.SMSG_DUNGEON_MAP));
			NetworkTests.Receive(stream, OpCodes.SMSG_DUNGEON_AUTOMAP_UPDATE);
			return map;
		}

		private static MapPoint Moved(NetworkStream stream) => new SmsgDungeonMove(NetworkTests.Receive(stream, OpCodes.SMSG_DUNGEON_MOVE)).MoveData.Position;

		private static void Expect(NetworkStream stream, string message) =>
			Assert.Equal(message, new SmsgMessage(NetworkTests.Receive(stream, OpCodes.SMSG_MESSAGE)).Message);

		[Fact]
		public void Enter_EachEntranceGivesItsOwnMapWithThePlayerOnItsStartTileAndTheExitTileLeadsBack()
		{
			using GameServer standIn = new GameServer(0, () => 42);
			standIn.Start();
			NetworkStream stream = Play(standIn);

			SmsgDungeonMap map = Enter(stream, EGameMode.InDungeon);
			QuarizaMap geometry = new QuarizaMap((byte)map.Width, (byte)map.Height, map.CompressedMapGeometry);
			Assert.Equal((0, 16, 16, 1, 0), (map.MapIndex, map.Width, map.Height, (int)geometry.GetTile(0, 0).WallNorth, (int)geometry.GetTile(1, 1).WallNorth));
			Assert.Equal(1, map.Reader.ReadByte());
			MapPoint start = new SerialWithPosition((Serial)map.Reader.ReadInt(), map.Reader).Position;
			Assert.Equal((2, 14, EDirection4.North, 0), (start.X, start.Y, start.Facing, (int)map.Reader.ReadByte()));

			NetworkTests.Send(stream, new CmsgDungeonMove(EDirection4.West));
			Assert.Equal(1, Moved(stream).X);
			Assert.Equal(0, new SmsgDungeonAutomapDataRequest(NetworkTests.Receive(stream, OpCodes.SMSG_DUNGEON_AUTOMAP_DATA_REQ)).RequestIndex);
			NetworkTests.Receive(stream, OpCodes.SMSG_DUNGEON_EXIT);

			map = Enter(stream, EGameMode.InDungeonLower_ClientOnly);
			map.Reader.ReadByte();
			start = new SerialWithPosition((Serial)map.Reader.ReadInt(), map.Reader).Position;
			Assert.Equal((1, 13, 14), (map.MapIndex, start.X, start.Y));
		}

		[Fact]
		public void Move_GoesWhereNoWallStopsItTurnsInPlaceAndIsDeniedAtAWall()
		{
			using GameServer standIn = new GameServer(0, () => 42);
			standIn.Start();
			NetworkStream stream = Play(standIn);
			Enter(stream, EGameMode.InDungeon);

			NetworkTests.Send(stream, new CmsgDungeonMove(EDirection4.North));
			MapPoint moved = Moved(stream);
			SmsgDungeonMapDiff diff = new SmsgDungeonMapDiff(NetworkTests.Receive(stream, OpCodes.SMSG_DUNGEON_MAP_DIFF));
			Assert.Equal((0, 0, 1), (diff.ReadDiffList().Count(), diff.ReadDiffList().Count(), diff.ReadDiffList().Count()));
			NetworkTests.Receive(stream, OpCodes.SMSG_DUNGEON_AUTOMAP_UPDATE);
			NetworkTests.Send(stream, new CmsgDungeonFacing(EDirection4.East));
			MapPoint turned = Moved(stream);
			Assert.Equal((2, 13, 2, 13, EDirection4.East), (moved.X, moved.Y, turned.X, turned.Y, turned.Facing));

			NetworkTests.Send(stream, new CmsgDungeonMove(EDirection4.South));
			NetworkTests.Send(stream, new CmsgDungeonMove(EDirection4.South));
			NetworkTests.Send(stream, new CmsgDungeonMove(EDirection4.South));
			Assert.Equal((14, 15), (Moved(stream).Y, Moved(stream).Y));
			NetworkTests.Receive(stream, OpCodes.SMSG_DUNGEON_MOVE_DENY);
		}

		[Fact]
		public void Automap_SentAsTheClientDisconnectsComesBackOnTheNextEntry()
		{
			using GameServer standIn = new GameServer(0, () => 42);
			standIn.Start();
			NetworkStream stream = Play(standIn);
			Enter(stream, EGameMode.InDungeon);
			AutomapData automap = new AutomapData(0);
			automap.DataFloors[2 * 16 + 14] = AutomapData.AM_FLOOR_SPECIAL;

			NetworkTests.Send(stream, new CmsgDisconnect(true));
			NetworkTests.Send(stream, new CmsgDungeonAutomapData().AddData(0, automap.DataFloors, automap.DataWallsNorth, automap.DataWallsWest, automap.DataWallsEast, automap.DataWallsSouth).End());
			stream.Socket.Shutdown(SocketShutdown.Send);
			while (stream.Read(new byte[256]) > 0)
			{
			}

			stream = NetworkTests.LogIn(standIn, "Ayla", "secret1", false).Item1;
			NetworkTests.Send(stream, new CmsgSelectGame(GameIDs.Yserbius));
			NetworkTests.Send(stream, new CmsgGalleryList());
			NetworkTests.Send(stream, new CmsgGalleryChoose(new SmsgGalleryListAck(NetworkTests.Receive(stream, OpCodes.SMSG_GALLERY_LIST_ACK)).Players[0].Serial));
			NetworkTests.Send(stream, new CmsgChangeLocation(EGameMode.InDungeon));
			SmsgDungeonAutomapData saved = new SmsgDungeonAutomapData(NetworkTests.Receive(stream, OpCodes.SMSG_DUNGEON_AUTOMAP_DATA));
			byte[] data = new byte[saved.UncompressedLength];
			Deflate.Decompress(saved.Data, saved.UncompressedLength, data);
			Assert.Equal(automap.DataFloors, new AutomapData(saved.Index, data, saved.UncompressedLength).DataFloors);
		}

		[Fact]
		public void UseSkill_OneWithPointsOnTheCasterIsUsedAndTheRulesRefuseTheOthers()
		{
			using GameServer standIn = new GameServer(0, () => 42);
			standIn.Start();
			NetworkStream stream = Play(standIn);
			Enter(stream, EGameMode.InDungeon);

			NetworkTests.Send(stream, new CmsgDungeonUseSkill(TwIndexes.SPELL_HEAL, true, Serial.MinusOne));
			Assert.Equal("+0", new SmsgDungeonExploreFloatingText(NetworkTests.Receive(stream, OpCodes.SMSG_DUNGEON_EXPLORE_FLOATING_TEXT)).Text);
			Expect(stream, "Ayla uses spell 20 on Ayla.");
			NetworkTests.Send(stream, new CmsgDungeonUseSkill(TwIndexes.SKILL_DETECT, false, Serial.MinusOne));
			Expect(stream, "You know nothing of that.");
			NetworkTests.Send(stream, new CmsgDungeonUseSkill(TwIndexes.SPELL_HEAL, true, (Serial)12345));
			Expect(stream, "Your target is not in your party.");
		}
	}

	/// <summary>
	/// The skills and spells menu's job through the client's own explore mode in the running kernel:
	/// the map's answer loads the dungeon's mode, a spell invoked as the menu's button does goes out
	/// through the explore submode, and the stand-in's update takes its mana off the player. The
	/// kernel stayed in its loading mode, so the test gives it what the login and game's choice would
	/// have (the resource folder's packs, the pointer, the game's assets) and loads that mode again after.
	/// </summary>
	[Collection("Kernel")]
	public class DungeonExploreTests
	{
		[Fact]
		public void UseSkill_TheMenusSpellGoesOutThroughTheExploreModeAndItsManaComesOffThePlayer()
		{
			using ItemsTests.Playing playing = new ItemsTests.Playing(new List<PointAllocation> { new PointAllocation(0, 0) { PtsAllocated = 1 } });
			GameKernel kernel = CoreBusServices.Get<GameKernel>();
			LPKFileSystem files = playing.OnGameThread(() => CoreBusServices.Get<LPKFileSystem>(true));
			try
			{
				playing.Do(() =>
				{
					CoreBusServices.Register(LoginTests.Packs.Value, true);
					CoreBusServices.Register<IPointerController>(new UiPointerController(), true);
					kernel.LoadAssetProviders(GameIDs.Yserbius);
				});
				playing.Send(new CmsgChangeLocation(EGameMode.InDungeon));
				playing.Until(() => kernel.CurrentMode is ModeDungeon dungeon && dungeon.View?.IsInitialized == true && dungeon.MyPosition != null);
				int mana = playing.Player.ManaCurrent;

				playing.Do(() => EventSink.InvokeSkill(0, true, false));
				playing.Until(() => playing.Player.ManaCurrent == mana - 1);

				// The server's menu for an item whose icon is not on screen (no inventory open) has nowhere to go.
				playing.Do(() => EventSink.InvokeShowContextMenu(new ContextMenu("Sword", 0x40000009)));
			}
			finally
			{
				playing.Do(() =>
				{
					CoreBusServices.Register(files, true);
					kernel.LoadModeInit();
				});
				playing.Until(() => kernel.CurrentMode is ModeLoading);
			}
		}
	}

	/// <summary>
	/// The DevKit's maps editor in the running kernel, as DungeonExploreTests does: a move key pressed
	/// before New or Load, with no map to move on, moves nothing.
	/// </summary>
	[Collection("Kernel")]
	public class DevKitMapsTests
	{
		[Fact]
		public void Maps_AMoveKeyBeforeNewOrLoadMovesNothing()
		{
			using ItemsTests.Playing playing = new ItemsTests.Playing();
			GameKernel kernel = CoreBusServices.Get<GameKernel>();
			try
			{
				playing.Do(() => kernel.LoadMode(new ModeDevKit()));
				playing.Until(() => kernel.CurrentMode is ModeDevKit devKit && devKit.View?.IsInitialized == true);
				playing.Do(() =>
				{
					ModeDevKit devKit = (ModeDevKit)kernel.CurrentMode;
					devKit.LoadSubmodeMaps();
					IInput kernelInput = CoreBusServices.Get<IInput>();
					InputManager input = new InputManager();
					input.Update(1, true, new KeyboardState(Keys.W), default);
					CoreBusServices.Register<IInput>(input, true);
					try
					{
						devKit.Submode.Update(1, 0.016);
					}
					finally
					{
						CoreBusServices.Register(kernelInput, true);
					}
					Assert.Null(((SubmodeDevKitMaps)devKit.Submode).Map);
				});
			}
			finally
			{
				playing.Do(() => kernel.LoadModeInit());
				playing.Until(() => kernel.CurrentMode is ModeLoading);
			}
		}
	}
}
