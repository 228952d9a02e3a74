/*
 * The rules the town and dungeon views rest on: an animation's frame timing (60 game frames a
 * second, looping or gone once played) and the dungeon view's reading of the map around the party
 * (walls relative to the facing, map diffs in view changing what is seen).
 */
using BELRIRA;
using BELRIRA.Assets.Maps;
using BELRIRA.Core.Input;
using BELRIRA.Core.UI;
using BELRIRA.Legacy.Assets.Maps;
using BELRIRA.Legacy.Assets.OriginalGame;
using BELRIRA.Legacy.Client.UI.Controls;
using BELRIRA.Legacy.Client.UI.Dungeon;
using BELRIRA.Legacy.Maps.Yserbius;
using Xunit;

namespace CommunityClient.Tests
{
	public class ViewsTests
	{
		public ViewsTests()
		{
			// xUnit builds a fresh class instance for every test, so this registration runs again
			// before each one.
			CoreBusServices.Register(new UserInterface(new InputManager()), true);
		}

		[Fact]
		public void TextureSequenceStepsEveryGameFramesPerFrameFromStartAndLoops()
		{
			// At 60 game frames a second, 6 game frames per picture make each step 0.1 s.
			var sequence = new UiTextureSequence(new QuarizaAnimationData("anim", 1, 0, 0, new ushort[] { 0, 1, 2 }), 6, true);
			sequence.Initialize();
			Assert.Equal(1, sequence.FrameIndex);

			// 0.05 s is under one step, so the index stays; adding 0.06 s makes 0.11 s and moves
			// it to 2; 0.1 s more passes the last of three frames and wraps to 0.
			sequence.Update(0, 0.05);
			Assert.Equal(1, sequence.FrameIndex);
			sequence.Update(0, 0.06);
			Assert.Equal(2, sequence.FrameIndex);
			sequence.Update(0, 0.1);
			Assert.Equal(0, sequence.FrameIndex);
			Assert.False(sequence.IsDisposed);
		}

		[Fact]
		public void TextureSequenceThatDoesNotRepeatGoesAfterItsLastFrame()
		{
			var particle = new UiTextureSequence(new QuarizaAnimationData("effect", 0, 0, 0, new ushort[] { 0, 1 }), 6, false);
			particle.Initialize();

			// 0.15 s passes one 0.1 s step; 0.1 s more runs past the second and last frame, so the
			// sequence disposes itself instead of looping.
			particle.Update(0, 0.15);
			Assert.Equal(1, particle.FrameIndex);
			Assert.False(particle.IsDisposed);
			particle.Update(0, 0.1);
			Assert.True(particle.IsDisposed);
		}

		[Fact]
		public void PointOfViewReadsWallsRelativeToTheFacingAndAppliesDiffsInView()
		{
			var map = new QuarizaMap();
			QuarizaMapTile here = map.GetTile(5, 5);
			here.WallEast = 3; here.DecoEast = 1; here.WallNorth = 4; here.WallSouth = 6;
			map.GetTile(6, 5).WallEast = 7;
			var position = new MapPoint(5, 5, 0, EDirection4.East);
			var pov = new UiDungeonPOV(184, 116, 184, 116, false);

			pov.UpdateData(map, position);
			// Facing east, the front wall and its decoration come from the east side, north is the
			// left side wall, south is the right, and slot 11 holds the east wall of the tile
			// ahead at (6, 5).
			Assert.Equal(new byte[] { 3, 1, 4, 6, 7 }, new[] { pov.FlatWalls[14], pov.FlatItems[14], pov.SideWalls[10], pov.SideWalls[11], pov.FlatWalls[11] });

			pov.MapDiffs_AddWallItems(new MapDiff(5, 5, (byte)EDirection4.East, 9), position);
			// Adding 5 to a direction addresses the invisible wall on that side, which clears the
			// left wall here to 0.
			pov.MapDiffs_AddInvisibleWalls(new MapDiff(5, 5, 5 + (byte)EDirection4.North, 1), position);
			pov.MapDiffs_AddFloorItems(new MapDiff(5, 5, 4, 128), position);
			// Tile (1, 1) is outside the view, so item 50 must not appear.
			pov.MapDiffs_AddFloorItems(new MapDiff(1, 1, 4, 50), position);
			pov.UpdateData(map, position);
			Assert.Equal(new byte[] { 9, 0 }, new[] { pov.FlatItems[14], pov.SideWalls[10] });
			Assert.Equal(128, pov.DrawDecoOverlay);
			Assert.DoesNotContain((byte)50, pov.FloorItems);

			// Clearing the diffs brings back the map's own decoration and wall and drops the floor
			// overlay to 0.
			pov.MapDiffs_ResetAll();
			pov.UpdateData(map, position);
			Assert.Equal(new byte[] { 1, 4, 0 }, new[] { pov.FlatItems[14], pov.SideWalls[10], (byte)pov.DrawDecoOverlay });
		}
	}
}
