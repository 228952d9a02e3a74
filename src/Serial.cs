using System;

namespace BELRIRA
{
    /// <summary>
    /// Serves as a strong type for UO's serial property, which can
    /// be one of 3 things:
    /// 0x0 - NotAllowedSerial, can be thought of as a placeholder
    /// 0x1 - 0x3FFFFFFF
    ///     I've taken this as a valid mobile serial (0x1)
    ///         or invalid mobile serial (0x3FFFFFFF)
    /// 0x40000000-0x7FFFFFF
    ///     I've taken this as a valid item serial (0x40000000)
    ///         or invalid item serial (0x7FFFFFFF)
    /// </summary>
    public struct Serial :
        IComparable,
        IComparable<Serial>
    {
        private static Serial _LastMobile = (Serial)1;
        private static Serial _LastItem = (Serial)0x40000000;

        public static Serial NewMobile => _LastMobile++;
        public static Serial NewItem => _LastItem++;

        public static readonly Serial Zero = new Serial(0);
        public static readonly Serial MinusOne = new Serial(-1);

        private int _Serial;
        private Serial(
            Int32 serial) =>
            _Serial = serial;

        /// <summary>
        /// The biggest misnomer here is "Value", as in, the
        /// way UO expresses what value means. Value here, is
        /// the mobile/item serial.
        /// </summary>
        public Int32 Value => _Serial;
        public Boolean IsMobile => _Serial > 0 && _Serial < 0x40000000;
        public Boolean IsItem => _Serial >= 0x40000000 && _Serial <= 0x7FFFFFFF;
        public Boolean IsValid => _Serial > 0;


        public override int GetHashCode() => _Serial;
        public Int32 CompareTo(Serial other) => _Serial.CompareTo(other._Serial);
        public Int32 CompareTo(Object other)
        {
            if (other is Serial ser)
            {
                return CompareTo(ser);
            }
            if (other == null)
            {
                return -1;
            }
            throw new ArgumentException();
        }

        public override bool Equals(
            object o)
        {
            if (o == null || !(o is Serial))
            {
                return false;
            }
            return ((Serial)o)._Serial == _Serial;
        }
        public static bool operator ==(Serial l, Serial r)
        {
            return l._Serial == r._Serial;
        }
        public static bool operator !=(Serial l, Serial r)
        {
            return (l._Serial != r._Serial);
        }

        public override string ToString()
        {
            return string.Format("0x{0:X8}", _Serial);
        }

        /// <summary>
        /// Allows for the implicit conversion of a serial to an integer.
        /// </summary>
        public static implicit operator int(Serial a) => a._Serial;

        /// <summary>
        /// Allows for the implicit conversion of an integer to a serial.
        /// </summary>
        public static implicit operator Serial(int a) => new Serial(a);
    }
}
