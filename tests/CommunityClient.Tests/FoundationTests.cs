/*
 * The foundation's rules that jobs rest on: the CRC-32 pair that manifest verification and the
 * agreement check compare, HTML escaping of typed text, map-point stepping in the dungeon, and the
 * pooled buffers that map decompression uses.
 */
using System.Text;
using BELRIRA.Assets.Maps;
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.IO.Compression;
using BELRIRA.Core.Utilities;
using Xunit;

namespace CommunityClient.Tests
{
	public class FoundationTests
	{
		[Fact]
		public void Crc32IsTheIeeeChecksumOfBytesAndOfUtf8Text()
		{
			// The IEEE CRC-32 check value for the ASCII bytes of "123456789" is 0xCBF43926, and
			// the string overload must match it, so plain ASCII text hashes to the same bytes. A
			// null array gives 0.
			Assert.Equal(0xCBF43926u, CRC32.ComputeChecksum(Encoding.ASCII.GetBytes("123456789")));
			Assert.Equal(0xCBF43926u, CRC32.ComputeChecksum("123456789"));
			Assert.Equal(0u, CRC32.ComputeChecksum((byte[])null));
		}

		[Fact]
		public void Crc32ReverseIsTheChecksumOfTheBytesLastToFirst()
		{
			Assert.Equal(0x015F0201u, CRC32.ComputeChecksumReverse(Encoding.ASCII.GetBytes("123456789")));
		}

		[Fact]
		public void EscapedTextHasNoMarkupAndUnescapesToItself()
		{
			// Besides markup and quotes, the text already holds "&amp;" and "&lt;", so escaping
			// must escape existing ampersands too, or the round trip would turn "&amp;" into "&".
			const string typed = "<b>Tom & \"Jerry\"</b> it's `&amp;` &lt;";
			string escaped = EscapeHtml.DoEscapeCharacters(typed);

			Assert.DoesNotContain("<", escaped);
			Assert.Equal(typed, EscapeHtml.DoReplaceEscapedCharacters(escaped));
		}

		[Fact]
		public void NextTileIsANewPointOneStepAwayWithTheSameFacing()
		{
			MapPoint start = new MapPoint(4, 1, 0, EDirection4.East);

			// Each call returns a new point: from (4,1), North gives (4,0) and West gives (3,1).
			// Facing stays East, and start is left unchanged.
			MapPoint north = MapPoint.GetNextTileFromDirection(start, EDirection4.North);
			MapPoint west = MapPoint.GetNextTileFromDirection(start, EDirection4.West);

			Assert.Equal((4, 0, EDirection4.East), (north.X, north.Y, north.Facing));
			Assert.Equal((3, 1), (west.X, west.Y));
			Assert.Equal((4, 1), (start.X, start.Y));
		}

		[Fact]
		public void ForwardAndRightFollowTheFacingAndMoveThePoint()
		{
			MapPoint position = new MapPoint(4, 1, 0, EDirection4.South);
			MapPoint.GetForwardAndRight(position, out OrientedPoint steps);

			// Facing South, adding Forward takes Y from 1 to 2. Subtracting Right then takes X
			// from 4 to 5.
			position += steps.Forward;
			Assert.Equal((4, 2, EDirection4.South), (position.X, position.Y, position.Facing));
			position -= steps.Right;
			Assert.Equal((5, 2), (position.X, position.Y));
		}

		[Fact]
		public void SharedBuffersOfOneNameAreDistinctWhileLentAndReusedAfter()
		{
			SharedBuffer first = new SharedBuffer("FoundationTests", 10);
			SharedBuffer second = new SharedBuffer("FoundationTests", 10);
			Assert.NotSame(first.Buffer, second.Buffer);

			byte[] lent = first.Buffer;
			lent[0] = 7;
			first.Dispose();
			// Once first is disposed, the same array is lent again. With the third argument true,
			// the 7 written into it reads back as 0.
			using (SharedBuffer again = new SharedBuffer("FoundationTests", 10, true))
			{
				Assert.Same(lent, again.Buffer);
				Assert.Equal(0, again.Buffer[0]);
			}
			second.Dispose();
		}
	}
}
