/*
 * Compresses byte arrays with the framework's DeflateStream, either as one stream or as a series
 * of separately compressed chunks of up to 512 KiB, and reads back data written with size
 * prefixes. Both compression paths write into a SharedBuffer-backed memory stream and then copy
 * only the bytes written into an exact-size array. The prefixed write stores the uncompressed
 * length, then the compressed length, then the bytes. ReadCompressedDataPrefixed consumes them in
 * that same order and fills a buffer of the stated size through Decompress, or, for chunked data,
 * chunk by chunk.
 */
using System.IO;
using System.IO.Compression;
using BELRIRA.Core.Extensions;

namespace BELRIRA.Core.IO.Compression
{
    /// <summary>
    /// The class for compressing and decompressing data.
    /// </summary>
    internal static class Deflate
    {
        /// <summary>
        /// Chunk size to use for data compression.
        /// </summary>
        private const int ChunkSize = 512 * 1024;

        /// <summary>
        /// Extra output space for deflate block headers and chunk size prefixes on very small inputs.
        /// </summary>
        private const int CompressionBufferPadding = 64;

        /// <summary>
        /// Prepare and return compressed data, returns true if it recommends using it, no output if false.
        /// </summary>
        internal static bool ReccomendCompression(byte[] uncompressedData, out byte[] compressedData, bool chunk)
        {
            Compress(uncompressedData, out compressedData, chunk);

            // True only when the result is under three quarters of the input: 1000 bytes
            // compressed to 740 gives 2960 < 3000, while 760 gives 3040 and returns false.
            if (compressedData.Length * 4 < uncompressedData.Length * 3)
                return true;
            else
                return false;
        }

        #region Write Data
        /// <summary>
        /// Flushes a byte array with deflate compression to an IO file.
        /// </summary>
        /// <param name="writer">The BinaryWriter to write to.</param>
        /// <param name="uncompressedData">Input data, uncompressed.</param>
        /// <param name="chunk">True to enable chunked sizing.</param>
        internal static void WriteCompressedDataPrefixed(IWriter writer, byte[] uncompressedData, bool chunk)
        {
            // Both prefixes are written, which is the layout ReadCompressedDataPrefixed expects.
            WriteCompressedData(writer, uncompressedData, true, true, chunk);
        }

        /// <summary>
        /// Flushes a byte array with deflate compression to an IO file, with control on whether to provide prefixes.
        /// </summary>
        /// <param name="writer">The BinaryWriter to write to.</param>
        /// <param name="uncompressedData">Input data, uncompressed.</param>
        /// <param name="prefixUncompressedSize">True to store the uncompressed size before the data.</param>
        /// <param name="prefixCompressedSize">True to store the compressed size before the data.</param>
        /// <param name="chunk">True to enable chunked sizing.</param>
        internal static void WriteCompressedData(IWriter writer, byte[] uncompressedData, bool prefixUncompressedSize, bool prefixCompressedSize, bool chunk)
        {
            // Gets the (potentially more efficient) compressed data.
            Compress(uncompressedData, out var compressedData, chunk);

            // Writes the size prefixes.
            if (prefixUncompressedSize)
                writer.Write7BitInt(uncompressedData.Length);

            // The prefixes always come before the data in this fixed order, uncompressed then
            // compressed, each as a 7-bit encoded integer.
            if (prefixCompressedSize)
                writer.Write7BitInt(compressedData.Length);

            // Writes the compressed data.
            writer.Write(compressedData);
        }
        /// <summary>
        /// Compresses the requested data into a byte array.
        /// </summary>
        internal static void Compress(byte[] uncompressedData, out byte[] compressedData, bool chunk)
        {
            // Compresses all the data at once.
            if (!chunk)
            {
                // Output space is sized at one and a half times the input plus a small padding; the
                // MemoryStream wraps this fixed buffer and can't grow past it.
                using (var chunkByteBuffer = new SharedBuffer("Deflate Compression Buffer", (int)(uncompressedData.Length * 1.5f) + CompressionBufferPadding, true))
                using (MemoryStream commitDataStream = new MemoryStream(chunkByteBuffer.Buffer))
                using (var compressor = new DeflateStream(commitDataStream, CompressionMode.Compress, true))
                {
                    compressor.Write(uncompressedData, 0, uncompressedData.Length);
                    // Closing the compressor flushes the final deflate block; leaveOpen was passed
                    // as true, so the memory stream stays usable and its Position gives the
                    // compressed length.
                    compressor.Close();

                    compressedData = new byte[commitDataStream.Position];
                    // Copies only the bytes actually written, since the shared buffer is larger
                    // than the result.
                    System.Array.Copy(chunkByteBuffer.Buffer, compressedData, commitDataStream.Position);
                }
            }
            // Chunked compression, for larger files (chunkByteSize)
            else
            {
                // Data currently uncompressed.
                var uncompressedDataPosition = 0;

                var chunkByteBuffer = new SharedBuffer("Deflate Compression Buffer", (int)(uncompressedData.Length * 1.5f) + CompressionBufferPadding, true);
                using (MemoryStream commitDataStream = new MemoryStream(chunkByteBuffer.Buffer))
                {
                    // With an empty input the loop never runs and the result is an empty array.
                    while (uncompressedDataPosition < uncompressedData.Length)
                    {
                        // Example: a 1,200,000 byte input is split into chunks of 524,288, 524,288
                        // and 151,424 bytes, each compressed on its own.
                        var currentChunkSize = uncompressedData.Length - uncompressedDataPosition;
                        if (currentChunkSize > ChunkSize)
                            currentChunkSize = ChunkSize;

                        // Each chunk gets a fresh deflate stream in a temporary buffer twice the
                        // chunk size, so every chunk is a complete deflate stream of its own.
                        using (SharedBuffer chunk2Buffer = new SharedBuffer("Deflate Compression Buffer Temporary", ChunkSize * 2, false))
                        using (MemoryStream chunkStream = new MemoryStream(chunk2Buffer.Buffer))
                        {
                            // Gets the compressed data.
                            using (DeflateStream compressor = new DeflateStream(chunkStream, CompressionMode.Compress, true))
                            {
                                compressor.Write(uncompressedData, uncompressedDataPosition, currentChunkSize);
                                compressor.Close();
                            }

                            // Copies that data into the output stream.
                            var currentChunkPosition = (int)chunkStream.Position;
                            // Each chunk is laid out as its uncompressed length, then its
                            // compressed length, then its compressed bytes.
                            commitDataStream.Write7BitInteger(currentChunkSize);
                            commitDataStream.Write7BitInteger(currentChunkPosition);
                            // The bytes are copied straight into the stream's backing array at the
                            // current position, bypassing the stream. The next line therefore
                            // advances Position by hand so later prefixes don't overwrite them.
                            System.Array.Copy(chunk2Buffer.Buffer, 0, chunkByteBuffer.Buffer, commitDataStream.Position, chunkStream.Position);
                            commitDataStream.Position += chunkStream.Position;
                            uncompressedDataPosition += currentChunkSize;
                        }
                    }

                    compressedData = new byte[commitDataStream.Position];
                    System.Array.Copy(chunkByteBuffer.Buffer, compressedData, commitDataStream.Position);
                }
                chunkByteBuffer.Dispose();
            }
        }
        #endregion

        #region Read Data
        /// <summary>
        /// Reads and decompresses the next data in an IO reader.
        /// </summary>
        /// <returns>The decompressed data.</returns>
        /// <param name="chunk">True for data written with chunked sizing.</param>
        internal static byte[] ReadCompressedDataPrefixed(IReader reader, bool chunk = false)
        {
            // Reads the two prefixes in the order WriteCompressedData writes them when both are
            // enabled.
            var uncompressedSize = reader.Read7BitInt();
            var compressedSize = reader.Read7BitInt();

            var uncompressedBuffer = new byte[uncompressedSize];
            if (!chunk)
            {
                Decompress(reader.ReadBytes(compressedSize), uncompressedSize, uncompressedBuffer);
                return uncompressedBuffer;
            }

            ReadChunks(reader, uncompressedBuffer);
            return uncompressedBuffer;
        }

        /// <summary>
        /// Fills a buffer from chunked data: a series of chunks, each prefixed the same way, in order.
        /// </summary>
        internal static void ReadChunks(IReader reader, byte[] uncompressedBuffer)
        {
            for (var position = 0; position < uncompressedBuffer.Length;)
            {
                var chunkData = ReadCompressedDataPrefixed(reader);
                System.Array.Copy(chunkData, 0, uncompressedBuffer, position, chunkData.Length);
                position += chunkData.Length;
            }
        }

        /// <summary>
        /// Decompresses memory into an uncompressed buffer.
        /// </summary>
        internal static void Decompress(byte[] compressedData, int uncompressedSize, byte[] uncompressedBuffer)
        {
            using (MemoryStream commitDataStream = new MemoryStream(compressedData))
            {
                commitDataStream.Position = 0;
                using (DeflateStream decompressor = new DeflateStream(commitDataStream, CompressionMode.Decompress))
                {
                    var uncompressedDataPosition = 0;

                    // Read may return fewer bytes than asked, so this loops until the target size
                    // is reached; a zero return means the stream ended early and leaves the rest
                    // of the buffer untouched.
                    while (uncompressedDataPosition < uncompressedSize)
                    {
                        var length = decompressor.Read(uncompressedBuffer, uncompressedDataPosition, uncompressedSize - uncompressedDataPosition);

                        // End of stream
                        if (length == 0)
                            break;

                        uncompressedDataPosition += length;
                    }
                }
            }
        }
        #endregion
    }
}
