/*
 * Turns a movement command into an absolute direction based on the current facing and passes it to
 * a caller's callback. It also converts between EDirection4 and the integer facing that map
 * scripts use. Turns go through a fixed lookup, while steps add a relative offset to the facing.
 * MapDiff is a four-byte record that is read and written in one field order.
 */
using System;
using BELRIRA.Assets.Maps;
using BELRIRA.Legacy.Assets.Constants;

namespace BELRIRA.Legacy.Maps.Yserbius
{
    internal static class QuarizaMoveHelper
    {
        /// <summary>
        /// Turns report the new facing through onFacing, while Forward, Left, Back and Right report
        /// the absolute step direction through onMove. Any other action calls neither callback, and
        /// the caller sees the result only through the callback that fires.
        /// </summary>
        internal static void DoMoveActionCallback(EDirection4 facing, EMoveActionType moveAction, Action<EDirection4> onMove, Action<EDirection4> onFacing)
        {
            if (moveAction == EMoveActionType.TurnLeft)
            {
                facing = GetDirectionFromTurn(facing, true);
                onFacing(facing);
            }
            else if (moveAction == EMoveActionType.Forward)
            {
                facing = GetDirectionRotated(facing, EDirection4.North);
                onMove(facing);
            }
            else if (moveAction == EMoveActionType.TurnRight)
            {
                facing = GetDirectionFromTurn(facing);
                onFacing(facing);
            }
            else if (moveAction == EMoveActionType.Left)
            {
                facing = GetDirectionRotated(facing, EDirection4.West);
                onMove(facing);
            }
            else if (moveAction == EMoveActionType.Back)
            {
                facing = GetDirectionRotated(facing, EDirection4.South);
                onMove(facing);
            }
            else if (moveAction == EMoveActionType.Right)
            {
                facing = GetDirectionRotated(facing, EDirection4.East);
                onMove(facing);
            }
        }

        /// <summary>
        /// Returns the direction a quarter turn away: counterclockwise when left is true (North to
        /// West), clockwise otherwise (North to East). An unlisted value falls back to North.
        /// </summary>
        private static EDirection4 GetDirectionFromTurn(EDirection4 inDirection, bool left = false)
        {
            switch (inDirection)
            {
                case EDirection4.North:
                    return left ? EDirection4.West : EDirection4.East;
                case EDirection4.East:
                    return left ? EDirection4.North : EDirection4.South;
                case EDirection4.South:
                    return left ? EDirection4.East : EDirection4.West;
                case EDirection4.West:
                    return left ? EDirection4.South : EDirection4.North;
                default:
                    return EDirection4.North;
            }
        }

        /// <summary>
        /// Treats both directions as numbers, adds them and wraps the sum modulo 4, so the rotation
        /// depends on the integer order of EDirection4's members.
        /// </summary>
        private static EDirection4 GetDirectionRotated(EDirection4 facing, EDirection4 dirAsIfCurrentWasNorth)
        {
            return (EDirection4)(((int)dirAsIfCurrentWasNorth + (int)facing) % 4);
        }

        /// <summary>
        /// Map scripts number facings as 0 West, 1 South, 2 East and 3 North; any other number
        /// falls through the default label to West.
        /// </summary>
        internal static EDirection4 GetDirectionFromMapScriptFacing(int direction)
        {
            switch (direction)
            {
                default:
                case 0: return EDirection4.West;
                case 1: return EDirection4.South;
                case 2: return EDirection4.East;
                case 3: return EDirection4.North;
            }
        }

        /// <summary>
        /// Inverse of GetDirectionFromMapScriptFacing for the four directions; an unlisted enum
        /// value maps to 0, the West code.
        /// </summary>
        internal static int GetMapScriptFacingFromDirection(EDirection4 direction)
        {
            switch (direction)
            {
                default:
                case EDirection4.West: return 0;
                case EDirection4.South: return 1;
                case EDirection4.East: return 2;
                case EDirection4.North: return 3;
            }
        }
    }

    public class MapDiff
    {
        internal readonly byte X;
        internal readonly byte Y;
        internal readonly byte Facing;
        internal readonly byte Value;

        internal MapDiff(byte x, byte y, byte facing, byte value)
        {
            this.X = x;
            this.Y = y;
            this.Facing = facing;
            this.Value = value;
        }

        /// <summary>
        /// Reads the four bytes in the same order that Write emits them, and changing either order
        /// breaks round-tripping of stored diffs.
        /// </summary>
        internal MapDiff(Core.IO.IReader reader)
        {
            this.X = reader.ReadByte();
            this.Y = reader.ReadByte();
            this.Facing = reader.ReadByte();
            this.Value = reader.ReadByte();
        }

        internal void Write(Core.IO.IWriter writer)
        {
            writer.Write(X);
            writer.Write(Y);
            writer.Write(Facing);
            writer.Write(Value);
        }
    }
}
