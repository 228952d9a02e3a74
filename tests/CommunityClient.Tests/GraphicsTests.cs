/*
 * The graphics rules that jobs rest on: a texture the resource build encodes (PngProcessor through
 * BelriraTextureEncoder) decodes in the client to the same pixels, on the paletted path and on the
 * true-colour path.
 */
using System;
using BELRIRA.Assets;
using Xunit;

namespace CommunityClient.Tests
{
	public class GraphicsTests
	{
		[Fact]
		public void EncodedTexturesDecodeToTheSamePixels()
		{
			// Opaque colours and transparent runs (longer than a short run) take the palette.
			uint[] paletted = new uint[32 * 8];
			for (int i = 40; i < paletted.Length; i++)
			{
				paletted[i] = (i / 7 % 3) switch { 0 => 0xFF0000FFu, 1 => 0xFF00FF00u, _ => 0u };
			}

			// A premultiplied alpha ramp with colour steps small, medium and large, and runs, takes QOI.
			uint[] trueColor = new uint[32 * 8];
			for (int i = 0; i < trueColor.Length; i++)
			{
				uint a = (uint)(128 + i / 64 * 40), c = (uint)(i % 64 < 32 ? i % 3 : i % 64 < 48 ? i % 5 * 25 : 7) % a;
				trueColor[i] = a << 24 | c << 16 | (c / 2) << 8 | (uint)(i / 16 % 2 * 3) % a;
			}

			foreach (uint[] pixels in new[] { paletted, trueColor })
			{
				Assert.True(BelriraTextureEncoder.Encode("test.png", 32, 8, pixels, out byte[] data));
				uint[] decoded = BelriraTextureDecoder.Decode(data, out int width, out int height);

				Assert.Equal((32, 8), (width, height));
				Assert.Equal(pixels, decoded.AsSpan(0, pixels.Length).ToArray());
			}
		}
	}
}
