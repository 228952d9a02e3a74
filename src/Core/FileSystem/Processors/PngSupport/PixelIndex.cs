/*
 * An immutable pair of coordinates whose readonly fields only the constructor sets.
 */
namespace BELRIRA.Core.FileSystem.Processors.PngSupport {
    internal struct PixelIndex {
        public readonly int X;
        public readonly int Y;

        public PixelIndex(int x, int y) {
            X = x;
            Y = y;
        }
    }
}
