/*
 * The service bus's register, replace, unregister and ghost rules, and the arithmetic of the
 * extension methods and utilities that jobs rest on (7-bit chunk prefixes, hues, child order, plain text of rendered entries, layout bounds, DXT1 blocks).
 */
using System.Collections.Generic;
using System.IO;
using BELRIRA;
using BELRIRA.Assets.TextureEncoding;
using BELRIRA.Core.Extensions;
using BELRIRA.Core.Utilities;
using Microsoft.Xna.Framework;
using Xunit;

namespace CommunityClient.Tests
{
	public class FoundationBusTests
	{
		private class KernelBase { }
		private class Kernel : KernelBase { }
		private class Features { }
		private class State { }

		[Fact]
		public void GetFindsTheServiceByItsTypeOrByATypeItIsAssignableTo()
		{
			// Register returns the instance it stored. The same object answers for its base type
			// KernelBase.
			Kernel kernel = CoreBusServices.Register(new Kernel());

			Assert.Same(kernel, CoreBusServices.Get<Kernel>());
			Assert.Same(kernel, CoreBusServices.Get<KernelBase>(true));
			Assert.True(CoreBusServices.ServiceExists<KernelBase>());
		}

		[Fact]
		public void RegisteringOverALiveServiceReplacesItOnlyWhenAskedTo()
		{
			Features first = CoreBusServices.Register(new Features());

			// With false, registering over a live service of the same type keeps the first
			// instance.
			CoreBusServices.Register(new Features(), false);
			Assert.Same(first, CoreBusServices.Get<Features>());

			Features second = CoreBusServices.Register(new Features(), overwriteExisting: true);
			Assert.Same(second, CoreBusServices.Get<Features>());
		}

		[Fact]
		public void AnUnregisteredServiceStaysAGhostThatOnlyGhostLookupsSee()
		{
			State state = CoreBusServices.Register(new State());
			// After Unregister, the plain Get still returns the instance as a ghost, but
			// Get(false), useGhosts: false and ServiceExists all treat it as gone.
			CoreBusServices.Unregister<State>();

			Assert.Same(state, CoreBusServices.Get<State>());
			Assert.Null(CoreBusServices.Get<State>(false));
			Assert.Null(CoreBusServices.Get<State>(useGhosts: false));
			Assert.False(CoreBusServices.ServiceExists<State>());

			// A new registration takes the place of the ghost.
			State next = CoreBusServices.Register(new State());
			Assert.Same(next, CoreBusServices.Get<State>());

			// Unregister(false) leaves no ghost behind, so even an optional lookup finds nothing.
			CoreBusServices.Unregister<State>(false);
			Assert.Null(CoreBusServices.Get<State>(optional: true));
		}

		[Fact]
		public void SevenBitIntegersWriteLowGroupsFirstWithAContinuationBit()
		{
			MemoryStream stream = new MemoryStream();
			// 127 fits in seven bits and is written as 0x7F. 300 is 0x12C: its low seven bits 0x2C
			// with the continuation bit set give 0xAC, then 300 >> 7 = 2 gives 0x02.
			stream.Write7BitInteger(127);
			stream.Write7BitInteger(300);

			Assert.Equal(new byte[] { 0x7F, 0xAC, 0x02 }, stream.ToArray());
		}

		[Fact]
		public void HuesAreMultipliedScreenedAndContrasted()
		{
			Color hue = new Color(100, 200, 250, 255);

			// Multiplying clamps each channel at 255 and leaves alpha alone: 250 * 2 gives 255.
			// Screening at .5 gives 255 - (255 - c) / 2 truncated; for 100 that is 255 - 77.5 =
			// 177.5, which becomes 177.
			Assert.Equal(new Color(50, 100, 125, 255), hue.MultiplyHue(.5f));
			Assert.Equal(new Color(200, 255, 255, 255), hue.MultiplyHue(2f));
			Assert.Equal(new Color(177, 227, 252, 255), hue.ScreenHue(.5f));
			Assert.Equal(Color.Black, Color.Yellow.ContrastColor());
			Assert.Equal(Color.White, Color.Navy.ContrastColor());
		}

		[Fact]
		public void MovedItemEndsAtTheGivenIndex()
		{
			List<string> children = new List<string> { "a", "b", "c", "new" };

			// "new" goes from index 3 to index 1, the index that "b" had. The second call asks for
			// one past "c" and "new" ends last.
			children.Move("new", children.IndexOf("b"));
			Assert.Equal(new[] { "a", "new", "b", "c" }, children);

			children.Move("new", children.IndexOf("c") + 1);
			Assert.Equal(new[] { "a", "b", "c", "new" }, children);
		}

		[Fact]
		public void StrippedHtmlIsPlainText()
		{
			// Tags are removed and the &amp;, &lt; and &gt; entities are decoded; the br tag
			// leaves nothing behind.
			Assert.Equal("Tom & <Jerry>", "<span color='#fff'>Tom &amp; &lt;Jerry&gt;</span><br/>".StripHTML());
		}

		[Fact]
		public void BoundsAndRoundingKeepLayoutInRange()
		{
			Assert.Equal(7, MathUtility.BoundInt(7, 0, 10));
			Assert.Equal(10, MathUtility.BoundInt(12, 0, 10));
			// When the maximum (-3) is below the minimum (0), the result is the minimum.
			// RoundIntUp(5, 2) is 5 / 2 rounded up, which is 3.
			Assert.Equal(0, MathUtility.BoundInt(5, 0, -3));
			Assert.Equal(3, MathUtility.RoundIntUp(5, 2));
		}

		[Fact]
		public void Dxt1BlockHoldsTwo565ColorsAndTwoBitIndicesRowByRow()
		{
			// White (31, 63, 31) packs to 0xFFFF and red (31 << 11) to 0xF800, both written low
			// byte first. Each row of indices is one byte with pixel 0 in the lowest bits: pixel 0
			// gives 0x01, pixel 5 gives 3 << 2 = 0x0C in byte 5, and pixel 15 gives 2 << 6 = 0x80
			// in byte 7.
			ColorRgb565 white = new ColorRgb565(31, 63, 31);
			ColorRgb565 red = new ColorRgb565(31, 0, 0);
			DXTBlock block = new DXTBlock(white, red);
			block[0] = 1;
			block[5] = 3;
			block[15] = 2;

			Assert.Equal(new byte[] { 0xFF, 0xFF, 0x00, 0xF8, 0x01, 0x0C, 0x00, 0x80 }, block.AsByteArray());
			Assert.Equal(0xFF0000FFu, red.ToRGB888());
		}

		[Fact]
		public void Dxt1PaletteInterpolatesAndMatchesTransparentPixelsOnlyToTransparentEntries()
		{
			uint black = 0xFF000000, white = 0xFFFFFFFF;
			// InterpolateThird(white, black, 2) gives one third of white, 0x55 in each channel.
			// Gray 0x70 is closest to the half-way entry. The nearly transparent white (alpha
			// 0x10) matches only entry 3, the transparent one, at distance 0, even though entry 1
			// has its colour.
			uint[] palette = { black, white, ColorSupport.InterpolateHalf(black, white), 0x00000000 };

			Assert.Equal(0xFF555555u, ColorSupport.InterpolateThird(white, black, 2));
			Assert.Equal(2, ColorSupport.ChooseClosestColor4_DXT(palette, 0xFF707070, .3f, .6f, .1f, out _));
			Assert.Equal(3, ColorSupport.ChooseClosestColor4_DXT(palette, 0x10FFFFFF, .3f, .6f, .1f, out float dist));
			Assert.Equal(0f, dist);
		}
	}
}
