using System;
using System.Collections.Generic;
using BELRIRA.Core.Data;
using BELRIRA.Core.Extensions;
using BELRIRA.Assets.TextureEncoding;

namespace BELRIRA.Assets
{
    /// <summary>
    /// Encodes PNG files to QOI (Quite Okay Image Format). See https://qoiformat.org/
    /// </summary>
    internal class BelriraTextureEncoder
    {
        #region Static values and operations - QOI

        #region Tag Bytes

        /// <summary>
        /// (0x00) 00 PIXEL: Index into the array of previously seen pixels.
        /// This means the color seen will only matter if encountered previously, then it can be retrieved relatively quickly.
        /// </summary>
        internal const byte QOI_OP_INDEX = 0b00000000;

        /// <summary>
        /// (0x40) 01 DIFFERENCE: A difference to the previous pixel value in r,g,and b.
        /// Red takes the range [-2,1], blue takes the range [-2,1], and green takes the range [-2,1].
        /// A 3-bit bias of 2 is included for each value (-2 => 000, -1 => 001, 0 => 010, 1 => 011).
        /// </summary>
        internal const byte QOI_OP_DIFF = 0b01000000;

        /// <summary>
        /// (0x80) 10 LUMA: A difference to the previous pixel value in r,g,and b.
        /// Encoded in two bytes.
        /// Green difference takes the range [-32, 31]. 6-bit bias of 32.
        /// Difference to green is stored in BIAS(dr - dg) and BIAS (db - dg) as 4 bit values. [-8,7] Both 4-bit values have a bias of 8.
        /// </summary>
        internal const byte QOI_OP_LUMA = 0b10000000;

        /// <summary>
        /// (0xC0) 11 Run: 6-bit bias. Set by QOI_OP_Run_Long for large runs.
        /// </summary>
        internal const byte QOI_OP_RUN = 0b11000000;

        /// <summary>
        /// (0xFD)
        /// </summary>
        internal const byte QOI_OP_RUN_LONG = 0b11111101;

        /// <summary>
        /// (0xFE)
        /// </summary>
        internal const byte QOI_OP_RGB = 0b11111110;

        /// <summary>
        /// (0xFF)
        /// </summary>
        internal const byte QOI_OP_RGBA = 0b11111111;

        /// <summary>
        /// 0xC0
        /// </summary>
        internal const byte QOI_OP_MASK_HI_BITS = 0b11000000;

        #endregion

        #region Constants

        //Tag values for bit operations. These are alpha agnostic.

        /// <summary>
        /// 61
        /// </summary>
        internal const int QOI_MAX_RUN_SHORT = 61;

        /// <summary>
        /// Maximum number of palette entries (including the transparent entry)
        /// </summary>
        internal const int PAL_MAX_PALETTE = 240;

        /// <summary>
        /// (0xF0) Short run tag for paletted data
        /// </summary>
        internal const int PAL_OP_RUN = 240;

        /// <summary>
        /// (0xFF) Long run tag for paletted data
        /// </summary>
        internal const int PAL_OP_RUN_LONG = 255;

        /// <summary>
        /// 15
        /// </summary>
        internal const int PAL_MAX_RUN_SHORT = 15;

        internal const int TEXTURE_FLAG_IS_BW = 0x100;
        internal const int TEXTURE_FLAG_IS_PALETTE = 0x200;
        internal const int TEXTURE_FLAG_IS_NON_PRE_MUILTIPLIED = 0x400;

        private const byte OneHundredPercentAsHex = 0xFF;

        #endregion

        #region Static methods

        /// <summary>
        /// Encode a texture.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="pixels"></param>
        /// <param name="data"></param>
        internal static bool Encode(string filename, int width, int height, uint[] pixels, out byte[] data)
        {
            EncodeDesc encodeDesc = DescribePixels(filename, width, height, pixels);
            
            //Perform QOI encoding first (regardless of file-size; it could be superior to DXT in some circumstances)
            EncodeQoi(encodeDesc, out byte[] qoiCompressedData);

            //Normal texture? Fail now, because the texture is likely better to process raw (or on the CPU next to where it will be used, on an attached texture)
            if (!encodeDesc.IsBlocksOf4 || encodeDesc.IsLikelyNormalTexture)
            {
                //No choice buy to accept QOI if we cannot use a ridgid method like DXT1 encoding
                data = qoiCompressedData;
                return true;
            }
            BelriraTextureEncoder.EAlphaType belriraAlpha = encodeDesc.AlphaType;

            if (belriraAlpha == EAlphaType.Alpha_8Bit)
            {
                data = qoiCompressedData;
                return true;
            }

            int sizeBeforeDXT1 = encodeDesc.SizeDXT1;
            int sizeQOI = qoiCompressedData.Length;

            data = qoiCompressedData;
            return true;
        }

        /// <summary>
        /// Our attempt to define the pixels of the texture to allow compression to work on it
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="pixels"></param>
        /// <returns></returns>
        private static EncodeDesc DescribePixels(string filename, int width, int height, uint[] pixels)
        {
            //Palette element 0 is reserved for transparent black
            List<uint> allPalettePixels = new List<uint>() { 0x00000000 };
            bool isBW = false;
            EAlphaType belriraAlpha = EAlphaType.None;
            uint prevPixel = 0x00000000;
            uint prevRun = 0;
            int totalRuns = 0;
            int maxRunLength = 0;
            bool isPalette = true;
            for (int p = 0; p < (width * height); p++)
            {
                uint pixel = pixels[p];
                if (pixel.A() > 0)
                {
                    if (pixel.B() > pixel.A() || pixel.G() > pixel.A() || pixel.R() > pixel.A())
                    {
                        isBW = true;
                        isPalette = false;
                    }
                }
                if (isPalette && pixel.A() > 0 && pixel.A() < 0xFF)
                {
                    isPalette = false;
                }
                if (belriraAlpha == EAlphaType.None && pixel.A() < 0xFF)
                {
                    belriraAlpha = EAlphaType.Alpha_1Bit;
                }
                if (belriraAlpha == EAlphaType.Alpha_1Bit && pixel.A() > 0 && pixel.A() < 0xFF)
                {
                    belriraAlpha = EAlphaType.Alpha_8Bit;
                }
                if (isPalette)
                {
                    //Check if color is already listed
                    bool isListed = false;
                    for (int c = 0; c < allPalettePixels.Count; c++)
                    {
                        if (pixel == allPalettePixels[c])
                        {
                            isListed = true;
                            break;
                        }
                    }
                    if (!isListed)
                    {
                        if (allPalettePixels.Count < BelriraTextureEncoder.PAL_MAX_PALETTE)
                        {
                            allPalettePixels.Add(pixel);
                        }
                        else
                        {
                            isPalette = false;
                        }
                    }
                }
                if (p > 0)
                {
                    if (pixel == prevPixel)
                    {
                        prevRun += 1;
                    }
                    else
                    {
                        totalRuns += (int)prevRun;
                        prevRun = 0;
                        maxRunLength += 1;
                    }
                }
                if (p == (width * height) - 1)
                {
                    totalRuns += (int)prevRun;
                    maxRunLength += 1;
                }
                prevPixel = pixel;
            }
            if (!isPalette)
            {
                allPalettePixels.Clear();
            }
            float runCoefficient = (float)totalRuns / (float)maxRunLength;

            //Special normal processing
            bool isBlackAndWhite = allPalettePixels.Count == 2; //Transparent and opaque? Force to palette 1 bit if so
            isBlackAndWhite = false;
            bool isNormalTexture = filename.ToLowerInvariant().Contains("_normal");

            return new EncodeDesc(width, height, pixels,
                isPalette ? allPalettePixels.ToArray() : null,
                isBlackAndWhite, isBW, isNormalTexture, belriraAlpha, runCoefficient);
        }

        #endregion

        #region Data writing

        private static void AddValueToByteList(List<byte> data, byte value) { data.Add(value); }
        private static void AddValueToByteList(List<byte> data, ushort value)
        {
            for (int x = 0; x < 2; x++)
            {
                data.Add((byte)(value & 0xFF));
                value >>= 8;
            }
        }
        private static void AddValueToByteList(List<byte> data, uint value)
        {
            for (int x = 0; x < 4; x++)
            {
                data.Add((byte)(value & 0xFF));
                value >>= 8;
            }
        }
        private static void AddValueToByteList_7BitInt(List<byte> data, int value)
        {
            uint u = (uint)value;
            while (u >= 0x80)
            {
                data.Add((byte)(u | 0x80));
                u >>= 7;
            }
            data.Add((byte)u);
        }

        #endregion

        private static readonly Stack<uint[]> _Palettes = new Stack<uint[]>();
        private static uint[] GetQoiPaletteThreadSafe()
        {
            lock (_Palettes)
            {
                if (_Palettes.Count > 0)
                {
                    return _Palettes.Pop();
                }
                return new uint[64];
            }
        }
        private static void RetireQoiPaletteThreadSafe(uint[] palette)
        {
            lock (_Palettes)
            {
                _Palettes.Push(palette);
            }
        }

        /// <summary>
        /// Single encoder operation. Encodes the texture as DXT1 blocks.
        /// </summary>
        /// <param name="desc"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private static bool EncodeDXT1(EncodeDesc desc, out byte[] data)
        {
            int totalPixels = desc.Width * desc.Height; //Number of pixels not bytes
            //? DXT1 uses a QOI like palette table
            uint[] qoiPalette = GetQoiPaletteThreadSafe();
            Array.Clear(qoiPalette, 0, qoiPalette.Length);
            //? Allocate a capacity of the normal data size + maximum header size
            List<byte> allData = new List<byte>(8 + (totalPixels / 2));
            AddValueToByteList(allData, (uint)((uint)TEXTURE_TYPE.DXT1 | (desc.IsNonPreMultiplied ? BelriraTextureEncoder.TEXTURE_FLAG_IS_NON_PRE_MUILTIPLIED : 0)));
            AddValueToByteList(allData, (ushort)desc.Width);
            AddValueToByteList(allData, (ushort)desc.Height);

            uint[] dxt1Pixels = new uint[16];
            for (int h = 0; h < desc.Height; h += 4)
            {
                for (int w = 0; w < desc.Width; w += 4)
                {
                    //Copy the DXT1 pix4s into "dxt1Pixels"
                    dxt1Pixels[ 0] = desc.Pixels[((h + 0) * desc.Width) + (w + 0)];
                    dxt1Pixels[ 1] = desc.Pixels[((h + 0) * desc.Width) + (w + 1)];
                    dxt1Pixels[ 2] = desc.Pixels[((h + 0) * desc.Width) + (w + 2)];
                    dxt1Pixels[ 3] = desc.Pixels[((h + 0) * desc.Width) + (w + 3)];
                    dxt1Pixels[ 4] = desc.Pixels[((h + 1) * desc.Width) + (w + 0)];
                    dxt1Pixels[ 5] = desc.Pixels[((h + 1) * desc.Width) + (w + 1)];
                    dxt1Pixels[ 6] = desc.Pixels[((h + 1) * desc.Width) + (w + 2)];
                    dxt1Pixels[ 7] = desc.Pixels[((h + 1) * desc.Width) + (w + 3)];
                    dxt1Pixels[ 8] = desc.Pixels[((h + 2) * desc.Width) + (w + 0)];
                    dxt1Pixels[ 9] = desc.Pixels[((h + 2) * desc.Width) + (w + 1)];
                    dxt1Pixels[10] = desc.Pixels[((h + 2) * desc.Width) + (w + 2)];
                    dxt1Pixels[11] = desc.Pixels[((h + 2) * desc.Width) + (w + 3)];
                    dxt1Pixels[12] = desc.Pixels[((h + 3) * desc.Width) + (w + 0)];
                    dxt1Pixels[13] = desc.Pixels[((h + 3) * desc.Width) + (w + 1)];
                    dxt1Pixels[14] = desc.Pixels[((h + 3) * desc.Width) + (w + 2)];
                    dxt1Pixels[15] = desc.Pixels[((h + 3) * desc.Width) + (w + 3)];

                    //IN: dxt1Pixels
                    //OUT: Encode 4x4 as DXT1 data and insert into "allData"
                    EncodeDXT1_BLOCK(dxt1Pixels, allData);
                }
            }

            data = allData.ToArray();
            return true;
        }

        private static void EncodeDXT1_BLOCK(uint[] pixels, List<byte> allData)
        {
            //Method:
            //Fit line to 4x4 block
            ColorVectorSupport.VectorsCreate(pixels, out BelriraVector3 color0_v, out BelriraVector3 color1_v);
            ColorVectorSupport.VectorsGetMinMaxColor565(pixels, color0_v, color1_v, out ColorRgb565 color0, out ColorRgb565 color1);

            if (color0.Value < color1.Value)
            {
                ColorRgb565 swap = color0;
                color0 = color1;
                color1 = swap;
            }

            //Test three colors
            byte[] encoded;
            float error;
            encoded = EncodeDXT1_TryColors(pixels, color0, color1, out error);

            //Try color variations
            for (int v = 0; v < (3 * 16); v++)
            {
                ColorSupport.Variate565(color0, color1, v, out var x_color0, out var x_color1);
                if (x_color0.Value < x_color1.Value)
                {
                    var swap = x_color0;
                    x_color0 = x_color1;
                    x_color1 = swap;
                }

                byte[] encodedX = EncodeDXT1_TryColors(pixels, x_color0, x_color1, out float errorX);
                if (errorX < error)
                {
                    encoded = encodedX;
                    error = errorX;
                    color0 = x_color0;
                    color1 = x_color1;
                }

                //If error is insignificant, then do not bother searching more intensely
                if (error < 0.05f)
                {
                    break;
                }
            }

            //Apply encoded DXT1 block to the output data
            for (int i = 0; i < encoded.Length; i++)
            {
                allData.Add(encoded[i]);
            }
        }

        /// <summary>
        /// Return the output bits of comparing two colors. Lower bits = colors more accurate
        /// </summary>
        /// <param name="pixels"></param>
        /// <param name="color0"></param>
        /// <param name="color1"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private static byte[] EncodeDXT1_TryColors(uint[] pixels, ColorRgb565 color0, ColorRgb565 color1, out float error, float rWeight = 0.3f, float gWeight = 0.6f, float bWeight = 0.1f)
        {
            DXTBlock block = new DXTBlock(color0, color1);

            uint blockColor0 = color0.ToRGB888();
            uint blockColor1 = color1.ToRGB888();

            uint[] xtraColors = (EncodeDXT1_DoesBlockHaveAlpha(pixels)) ? new uint[]
            {
                blockColor0, blockColor1, ColorSupport.InterpolateHalf(blockColor0, blockColor1), 0x00000000
            } : new uint[]
            {
                blockColor0, blockColor1, ColorSupport.InterpolateThird(blockColor0, blockColor1, 1), ColorSupport.InterpolateThird(blockColor0, blockColor1, 2)
            };

            error = 0.0f;
            for (int i = 0; i < 16; ++i)
            {
                uint pixel = pixels[i];

                block[i] = ColorSupport.ChooseClosestColor4_DXT(xtraColors, pixel, rWeight, gWeight, bWeight, out float closestDist);

                error += closestDist;
            }
            return block.AsByteArray();
        }

        private static bool EncodeDXT1_DoesBlockHaveAlpha(uint[] pixels)
        {
            for (int i = 0; i < 16; ++i)
            {
                if (pixels[i].A() < 0x7F)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Single encoder operation. Encodes the texture as QOI (or paletted / black and white) data.
        /// </summary>
        /// <param name="desc"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private static bool EncodeQoi(EncodeDesc desc, out byte[] data)
        {
            int totalPixels = desc.Width * desc.Height; //Number of pixels not bytes
            //? QOI uses a palette table
            uint[] qoiPalette = GetQoiPaletteThreadSafe();
            Array.Clear(qoiPalette, 0, qoiPalette.Length);
            uint qoiPrevious = 0;
            int qoiRun = 0;
            int bytesPerPixelComponent = ((desc.IsBlackAndWhite || desc.IsPaletted) ? 1 : 4);
            int headerSize = 8 + (desc.IsPaletted ? (desc.Palette.Length * 3) + 1 : 0);
            List<byte> allData = new List<byte>((totalPixels * bytesPerPixelComponent) + headerSize);
            AddValueToByteList(allData, (uint)((uint)TEXTURE_TYPE.QOI |
                (desc.IsBlackAndWhite ? BelriraTextureEncoder.TEXTURE_FLAG_IS_BW : 0) |
                (desc.IsPaletted ? BelriraTextureEncoder.TEXTURE_FLAG_IS_PALETTE : 0) |
                (desc.IsNonPreMultiplied ? BelriraTextureEncoder.TEXTURE_FLAG_IS_NON_PRE_MUILTIPLIED : 0)));
            AddValueToByteList(allData, (ushort)desc.Width);
            AddValueToByteList(allData, (ushort)desc.Height);
            if (desc.IsPaletted)
            {
                AddValueToByteList(allData, (byte)desc.Palette.Length);
                for (int i = 1; i < desc.Palette.Length; i++)
                {
                    AddValueToByteList(allData, desc.Palette[i].R());
                    AddValueToByteList(allData, desc.Palette[i].G());
                    AddValueToByteList(allData, desc.Palette[i].B());
                }
            }

            for (int p = 0; p < totalPixels; p++)
            {
                //Previous can only be a run if there are pixels ahead of it
                bool isEnd = (p == (totalPixels - 1));

                uint pixel = desc.Pixels[p];

                if (desc.IsBlackAndWhite)
                {
                    AddValueToByteList(allData, (byte)((pixel.A() != 0) ? 1 : 0));
                    continue;
                }

                if (desc.IsPaletted)
                {
                    EncodeQoiPalette(desc.Palette, ref qoiPrevious, ref qoiRun, allData, isEnd, pixel);
                    continue;
                }

                uint current;
                if (pixel.A() == 0)
                {
                    //Fully transparent pixels are stored as 0
                    current = 0;
                }
                else if (pixel.A() == 0xFF)
                {
                    //100% alpha
                    current = pixel;
                }
                else if (desc.IsNonPreMultiplied)
                {
                    float invAlpha = pixel.A() / (float)0xFF;
                    float newR = pixel.R() * invAlpha;
                    float newG = pixel.G() * invAlpha;
                    float newB = pixel.B() * invAlpha;
                    current = (uint)((pixel.A() << 24) | ((uint)Math.Round(newB) << 16) | ((uint)Math.Round(newG) << 8) | (uint)Math.Round(newR));
                }
                else
                {
                    current = pixel;
                }

                EncodeQoiTrueColor(allData, qoiPalette, current, qoiPrevious, ref qoiRun, isEnd);
                qoiPrevious = current;
            }
            data = allData.ToArray();
            RetireQoiPaletteThreadSafe(qoiPalette);
            return true;
        }

        private static void EncodeQoiPalette(uint[] palette, ref uint qoiPrevious, ref int runCount, List<byte> allData, bool isEnd, uint pixel)
        {
            uint palIndex = uint.MaxValue;
            if (pixel.A() == 0)
            {
                palIndex = 0;
            }
            else
            {
                for (int x = 0; x < palette.Length; x++)
                {
                    if (palette[x].Equals(pixel))
                    {
                        palIndex = (uint)x;
                        break;
                    }
                }
                if (palIndex == uint.MaxValue)
                {
                    throw new Exception($"PngProcessor: Failed to find palette index.");
                }
            }
            //Very likely to be a run whenever larger palettes are in play (not true for RGB555 or pixel-art; see DescribePixels)
            if (palIndex == qoiPrevious)
            {
                runCount++;
                //End leads to QOI_OP_RUN
                if (isEnd)
                {
                    if (runCount <= BelriraTextureEncoder.PAL_MAX_RUN_SHORT)
                    {
                        AddValueToByteList(allData, (byte)(BelriraTextureEncoder.PAL_OP_RUN | (runCount - 1)));
                    }
                    else
                    {
                        AddValueToByteList(allData, (byte)BelriraTextureEncoder.PAL_OP_RUN_LONG);
                        AddValueToByteList_7BitInt(allData, runCount);
                    }
                }
            }
            else
            {
                //Write run value (if there is an active run)
                //! Run is set at the END of the sequence; the end of a val=A, val=B, val=B would mean that we are writing out A (back up one to access it)
                if (runCount > 0)
                {
                    if (runCount <= BelriraTextureEncoder.PAL_MAX_RUN_SHORT)
                    {
                        AddValueToByteList(allData, (byte)(BelriraTextureEncoder.PAL_OP_RUN | (runCount - 1)));
                    }
                    else
                    {
                        AddValueToByteList(allData, (byte)BelriraTextureEncoder.PAL_OP_RUN_LONG);
                        AddValueToByteList_7BitInt(allData, runCount);
                    }
                    runCount = 0;
                }
                AddValueToByteList(allData, (byte)palIndex);
                qoiPrevious = palIndex;
            }
        }

        private static void EncodeQoiTrueColor(List<byte> allData, uint[] qoiPalette, uint current, uint previous, ref int runCount, bool isEnd)
        {
            //Very likely to be a run whenever larger palettes are in play (not true for RGB555 or pixel-art; see DescribePixels)
            if (current == previous)
            {
                runCount++;
                //End leads to QOI_OP_RUN
                if (isEnd)
                {
                    if (runCount <= QOI_MAX_RUN_SHORT)
                    {
                        AddValueToByteList(allData, (byte)(QOI_OP_RUN | (runCount - 1)));
                    }
                    else
                    {
                        AddValueToByteList(allData, QOI_OP_RUN_LONG);
                        AddValueToByteList_7BitInt(allData, runCount);
                    }
                }
            }
            else
            {
                //Write run value (if there is an active run)
                //! Run is set at the END of the sequence; the end of a val=A, val=B, val=B would mean that we are writing out A (back up one to access it)
                if (runCount > 0)
                {
                    if (runCount <= QOI_MAX_RUN_SHORT)
                    {
                        AddValueToByteList(allData, (byte)(QOI_OP_RUN | (runCount - 1)));
                    }
                    else
                    {
                        AddValueToByteList(allData, QOI_OP_RUN_LONG);
                        AddValueToByteList_7BitInt(allData, runCount);
                    }
                    runCount = 0;
                }

                //! NEXT: Write palette, difference first, luma second, or full color in last resort
                int r = (int)((current >> 0) & 0xFF);
                int g = (int)((current >> 8) & 0xFF);
                int b = (int)((current >> 16) & 0xFF);
                int a = (int)((current >> 24) & 0xFF);
                int qoi_hash = (r * 3 + g * 5 + b * 7 + a * 11) % 64;
                if (qoiPalette[qoi_hash] == current)
                {
                    AddValueToByteList(allData, (byte)((uint)QOI_OP_INDEX | (uint)qoi_hash));
                }
                //? Differences is higher precision, but has two steps
                else if ((current & (0xFF000000)) == (previous & (0xFF000000)))
                {
                    //Color a vs. color b
                    int dr = r - ((int)(previous >> 0) & 0xFF);
                    int dg = g - ((int)(previous >> 8) & 0xFF);
                    int db = b - ((int)(previous >> 16) & 0xFF);
                    int dr_dg = dr - dg;
                    int db_dg = db - dg;
                    if ((dr > -3) && (dr < 2) &&
                        (dg > -3) && (dg < 2) &&
                        (db > -3) && (db < 2))
                    {
                        AddValueToByteList(allData, (byte)(QOI_OP_DIFF | ((dr + 2) << 4) | ((dg + 2) << 2) | ((db + 2) << 0)));
                    }
                    else if ((dr_dg > -9) && (dr_dg < 8) &&
                        (dg > -33) && (dg < 32) &&
                        (db_dg > -9) && (db_dg < 8))
                    {
                        AddValueToByteList(allData, (byte)((uint)QOI_OP_LUMA | (uint)(dg + 32)));
                        AddValueToByteList(allData, (byte)((uint)((dr_dg + 8) << 4) | (db_dg + 8)));
                    }
                    else
                    {
                        AddValueToByteList(allData, QOI_OP_RGB);
                        AddValueToByteList(allData, (byte)r);
                        AddValueToByteList(allData, (byte)g);
                        AddValueToByteList(allData, (byte)b);
                    }
                }
                else
                {
                    //Alpha changed, send RGBA
                    AddValueToByteList(allData, QOI_OP_RGBA);
                    AddValueToByteList(allData, current);
                }

                qoiPalette[qoi_hash] = current;
            }
        }

        #endregion

        #region Internal structs and classes

        private class EncodeDesc
        {
            internal readonly int Width;
            internal readonly int Height;
            internal readonly uint[] Pixels;
            internal readonly uint[] Palette;
            internal bool IsPaletted { get { return Palette != null; } }
            internal readonly bool IsBlackAndWhite;
            internal readonly bool IsNonPreMultiplied;
            internal readonly bool IsLikelyNormalTexture;
            internal bool IsBlocksOf4 { get { return (Width % 4) == 0 && (Height % 4) == 0; } }
            internal int SizeDXT1 { get { return (Width / 4) * (Height / 4) * 8; } }
            internal readonly EAlphaType AlphaType;
            internal readonly float RunCoefficient;

            internal EncodeDesc(int width, int height, uint[] pixels, uint[] palette, bool isBW, bool isNonPreMultiplied, bool likelyNormal, EAlphaType alphaType, float runCoefficient)
            {
                Width = width;
                Height = height;
                Pixels = pixels;
                Palette = palette;
                IsBlackAndWhite = isBW;
                IsNonPreMultiplied = isNonPreMultiplied;
                IsLikelyNormalTexture = likelyNormal;
                AlphaType = alphaType;
                RunCoefficient = runCoefficient;
            }
        }

        private enum EAlphaType
        {
            None = 0,
            Alpha_1Bit = 1,
            Alpha_8Bit = 2,
        }

        internal enum TEXTURE_TYPE : byte
        {
            QOI = 1,
            DXT1 = 2,
            DXT3 = 3,
            DXT5 = 4,
        }

        #endregion
    }
}
