namespace BELRIRA.Core.Data
{
    internal class BelriraVector4 : ISerializable
    {
        #region Public Static Stuff
        public static float Dot(BelriraVector4 vector1, BelriraVector4 vector2)
        {
            return vector1.X * vector2.X + vector1.Y * vector2.Y + vector1.Z * vector2.Z + vector1.W * vector2.W;
        }
        #endregion
        //
        // Summary:
        //     Creates a new instance of BelriraVector4 class.
        //
        // Parameters:
        //   x:
        //     Initial value for the x-coordinate of the vector.
        //
        //   y:
        //     Initial value for the y-coordinate of the vector.
        //
        //   z:
        //     Initial value for the z-coordinate of the vector.
        //
        //   w:
        //     Initial value for the w-coordinate of the vector.
        internal BelriraVector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public void Serialize(BELRIRA.Core.IO.IWriter writer) { writer.Write(X); writer.Write(Y); writer.Write(Z); writer.Write(W); }

        //
        // Summary:
        //     Gets a unit vector designating Z coordinate in space.
        internal static readonly BelriraVector4 UnitZ = new BelriraVector4(0f, 0f, 1f, 0f);
        //
        // Summary:
        //     Gets a unit vector designating Y coordinate in space.
        internal static readonly BelriraVector4 UnitY = new BelriraVector4(0f, 1f, 0f, 0f);
        //
        // Summary:
        //     Gets a unit vector designating W coordinate in space.
        internal static readonly BelriraVector4 UnitW = new BelriraVector4(0f, 0f, 0f, 1f);
        //
        // Summary:
        //     Gets a unit vector designating X coordinate in space.
        internal static readonly BelriraVector4 UnitX = new BelriraVector4(1f, 0f, 0f, 0f);
        //
        // Summary:
        //     The x coordinate of this BelriraVector4.
        internal float X;
        //
        // Summary:
        //     The y coordinate of this BelriraVector4.
        internal float Y;
        //
        // Summary:
        //     The z coordinate of this BelriraVector4.
        internal float Z;
        //
        // Summary:
        //     The w coordinate of this BelriraVector4.
        internal float W;

        //
        // Summary:
        //     Gets the squared length of the vector.
        //
        // Returns:
        //     The squared length of the vector.
        public float LengthSquared()
        {
            return X * X + Y * Y + Z * Z + W * W;
        }
        //
        // Summary:
        //     Calculates the normalized values from this vector.
        //
        // Parameters:
        //   value:
        //      Source BelriraVector4.
        internal static BelriraVector4 Normalize(BelriraVector4 value)
        {
            float val = 1f / (float)global::System.Math.Sqrt(value.X * value.X + value.Y * value.Y + value.Z * value.Z + value.W * value.W);
            return new BelriraVector4(value.X * val, value.Y * val, value.Z * val, value.W * val);
        }
        internal static BelriraVector4 Transform(BelriraVector4 value, BelriraMatrix4x4 matrix)
        {
            return new BelriraVector4(0, 0, 0, 0);
        }
        //
        // Summary:
        //     Returns a string representation of this BelriraVector4 in the
        //     format: x:[X] y:[Y] z:[Z] w:[W]
        //
        // Returns:
        //     A System.String representation of this BelriraVector4.
        public override string ToString()
        {
            return string.Format("x:{0:0.00} y:{1:0.00} z:{2:0.00} w:{3:0.00}", X, Y, Z, W);
        }
        //
        // Summary:
        //     Adds two vectors.
        //
        // Parameters:
        //   left:
        //     Source BelriraVector4 on the left of the add sign.
        //
        //   right:
        //     Source BelriraVector4 on the right of the add sign.
        //
        // Returns:
        //     Sum of the vectors.
        public static BelriraVector4 operator +(BelriraVector4 left, BelriraVector4 right)
        {
            return new BelriraVector4(left.X + right.X, left.Y + right.Y, left.Z + right.Z, left.W + right.W);
        }
        //
        // Summary:
        //     Subtracts a BelriraVector4 from a BelriraVector4.
        //
        // Parameters:
        //   left:
        //     Source BelriraVector4 on the left of the sub sign.
        //
        //   right:
        //     Source BelriraVector4 on the right of the sub sign.
        //
        // Returns:
        //     Result of the vector subtraction.
        public static BelriraVector4 operator -(BelriraVector4 left, BelriraVector4 right)
        {
            return new BelriraVector4(left.X - right.X, left.Y - right.Y, left.Z - right.Z, left.W - right.W);
        }
    }

    /// <summary>
    /// Classic UO PromptString data structure.
    /// </summary>
    internal class PromptString
    {
        #region Properties
        /// <summary>
        /// The target serial id, usually a GameCharacter or GameItem.
        /// </summary>
        internal readonly Serial Serial;
        /// <summary>
        /// Unique identifier for this specific prompt. If -1, it should be auto-generated by the server.
        /// </summary>
        internal int PromptIdentifier { get; set; }
        /// <summary>
        /// The label above the textbox input.
        /// </summary>
        internal readonly string Caption;
        /// <summary>
        /// Pre-filled text in the textbox. This can be left empty.
        /// </summary>
        internal readonly string DefaultValue;
        /// <summary>
        /// Maximum length in characters for the user input. This cannot exceed 254.
        /// </summary>
        internal readonly int MaxLength;
        #endregion

        #region Constructors
        internal PromptString(BELRIRA.Core.IO.IReader reader)
        {
            PromptIdentifier = reader.ReadInt();
            Serial = (Serial)reader.ReadInt();
            Caption = reader.ReadAsciiPrefix();
            DefaultValue = reader.ReadAsciiPrefix();
            MaxLength = reader.Read7BitInt();
        }
        #endregion

        internal void Serialize(BELRIRA.Core.IO.IWriter writer)
        {
            writer.Write(PromptIdentifier);
            writer.Write((int)Serial);
            writer.WriteAsciiPrefix(Caption);
            writer.WriteAsciiPrefix(DefaultValue);
            writer.Write7BitInt(MaxLength);
        }
    }

    internal class PropertyList
    {
        private System.Collections.Generic.Dictionary<string, string> _Properties;
        private const int SERIALIZATION_VERSION = 1;

        internal PropertyList() { }

        internal System.Collections.Generic.IEnumerable<global::System.Tuple<string, string>> GetProperties()
        {
            if (_Properties == null)
            {
                yield break;
            }
            foreach (global::System.Collections.Generic.KeyValuePair<string, string> prop in _Properties)
            {
                yield return new global::System.Tuple<string, string>(prop.Key, prop.Value);
            }
        }

        public bool HasProperty(string name)
        {
            if (_Properties == null)
            {
                return false;
            }

            return _Properties.ContainsKey(name.ToLowerInvariant());
        }

        public string this[string key]
        {
            get
            {
                if (_Properties == null) { return null; }
                if (_Properties.TryGetValue(key.ToLowerInvariant(), out string val))
                {
                    return val;
                }
                return null;
            }
            set
            {
                if (_Properties == null)
                {
                    _Properties = new global::System.Collections.Generic.Dictionary<string, string>();
                }
                _Properties[key.ToLowerInvariant()] = value;
            }
        }

        public void Clear()
        {
            if (_Properties == null) { return; }
            _Properties.Clear();
        }
        public void Remove(string key)
        {
            if (_Properties == null) { return; }
            _Properties.Remove(key.ToLowerInvariant());
        }

        public string GetString(string key)
        {
            return this[key];
        }
        public void SetString(string key, string value)
        {
            this[key] = value;
        }

        public bool GetBool(string key, bool defaultValue = false)
        {
            return GetInt(key, defaultValue ? 1 : 0) == 1;
        }
        public void SetBool(string key, bool value)
        {
            SetInt(key, value ? 1 : 0);
        }

        public int GetInt(string key, int defaultValue = 0)
        {
            if (int.TryParse(this[key], out int value))
            {
                return value;
            }
            return defaultValue;
        }
        public void SetInt(string key, int value)
        {
            this[key] = value.ToString();
        }

        public float GetFloat(string key)
        {
            if (float.TryParse(this[key], out float value))
            {
                return value;
            }
            return 0f;
        }
        public void SetFloat(string key, float value)
        {
            this[key] = value.ToString();
        }

        public long GetLong(string key)
        {
            if (long.TryParse(this[key], out long value))
            {
                return value;
            }
            return 0;
        }
        public void SetLong(string key, long value)
        {
            this[key] = value.ToString();
        }

        public global::System.DateTime GetDateTime(string key)
        {
            long val = GetLong(key);
            if (val == 0) { return global::System.DateTime.UtcNow; }
            return global::System.DateTime.FromBinary(val);
        }
        public void SetDateTime(string key, global::System.DateTime value)
        {
            SetLong(key, value.ToBinary());
        }

        public void Serialize(BELRIRA.Core.IO.IWriter writer)
        {
            writer.Write7BitInt(SERIALIZATION_VERSION);
            if (_Properties == null)
            {
                writer.Write7BitInt(0);
                return;
            }
            writer.Write7BitInt(_Properties.Count);
            foreach (var key in _Properties.Keys)
            {
                writer.WriteAsciiPrefix(key);
                writer.WriteAsciiPrefix(_Properties[key]);
            }
        }
        public PropertyList(BELRIRA.Core.IO.IReader reader)
        {
            int ver = reader.Read7BitInt();
            int count = reader.Read7BitInt();
            if (count == 0) { return; }
            _Properties = new global::System.Collections.Generic.Dictionary<string, string>();
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadAsciiPrefix();
                string value = reader.ReadAsciiPrefix();
                _Properties[key] = value;
            }
        }
    }
}

namespace BELRIRA.Core.Data.Tuples
{
    #region Tuples
    internal struct TupleIdTextureNameShortcut
    {
        internal readonly int ID;
        internal readonly BELRIRA.Assets.IBelriraTexture Texture;
        internal readonly string Name;
        internal readonly BELRIRA.Core.Input.InputEventKeyboard Shortcut;
        internal TupleIdTextureNameShortcut(int id, BELRIRA.Assets.IBelriraTexture texture, string name, BELRIRA.Core.Input.InputEventKeyboard shortcut = null)
        {
            ID = id;
            Texture = texture;
            Name = name;
            Shortcut = shortcut;
        }
    }
    #endregion
}
