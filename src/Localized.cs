/*
 * Serves localized text by integer index from a CSV in the LPK file system; the static constructor
 * loads it once into a shared dictionary. An entry can be used directly as text (AsString,
 * AsFormat, Split, string conversion). It can also be treated as the name of another file under
 * localization, whose lines form a string array that is loaded lazily and reloaded when the
 * empty-line choice changes. A missed lookup raises EventSink.InvokeLocalizationMissing and
 * returns an error instance or string instead of throwing. The int extensions let callers write an
 * index followed by .Localize().
 */
using System.Collections.Generic;
using BELRIRA.Core.FileSystem;
using BELRIRA.Core.IO;
using BELRIRA.Core.Network;

namespace BELRIRA
{
    internal static class AutoLocalizeNumbers
    {
        /// <summary>
        /// Lets an index be written as 42.Localize(). A miss behaves exactly like Localized.Get.
        /// </summary>
        public static Localized Localize(this int value)
        {
            return Localized.Get(value);
        }

        public static string Localize(this int value, params object[] args)
        {
            // Uses string.Format, so the text must not contain a placeholder numbered beyond the
            // supplied args. An error instance formats its message, which has no placeholders.
            return Localized.Get(value).AsFormat(args);
        }
    }

    /// <summary>
    /// Wraps localized strings and arrays of strings for use by the client.
    /// Loads from the local localization file.
    /// </summary>
    internal class Localized
    {
        #region PRIVATE_VARIABLES

        /// <summary>
        /// Map of all known strings by their index.
        /// </summary>
        private static readonly Dictionary<int, Localized> _Strings;

        /// <summary>
        /// This localized string's index.
        /// </summary>
        private readonly int _Index;

        /// <summary>
        /// Whether or not this string is an error string.
        /// </summary>
        private readonly bool _IsError;

        /// <summary>
        /// Value as string array (lazy loaded).
        /// </summary>
        private string[] _ValueAsArray;

        /// <summary>
        /// The underlying string value.
        /// </summary>
        private readonly string _Value;

        /// <summary>
        /// Whether or not to remove empty lines from localized string array.
        /// </summary>
        private bool _RemoveEmptyLinesFromArray;

        /// <summary>
        /// Flag for whether or not the value as array has to be reloaded.
        /// </summary>
        private bool _RemoveEmptyLinesChanged;

        #endregion

        #region STATIC_CONSTRUCTOR

        /// <summary>
        /// File system used to load localized files.
        /// </summary>
        private static LPKFileSystem FileSystem => CoreBusServices.Get<LPKFileSystem>(true);

        /// <summary>
        /// Initializes all localized strings and puts them in the map.
        /// </summary>
        static Localized()
        {
            // Runs once, on first use of the class, so the LPK file system must already be
            // available from CoreBusServices. An exception here leaves the type unusable for the
            // rest of the process.
            _Strings = new Dictionary<int, Localized>();
            using (CsvReaderEx csv = CsvReaderEx.Open(
                "localization.csv",
                FileSystem.GetFileBytes("localization/localization.csv"),
                0,
                1,
                ','))
            {
                // The do-while handles the row the reader starts on before the first Advance. A
                // later row with the same index overwrites the earlier one.
                do
                {
                    int idx = csv.GetInt("i", 0);
                    string str = csv.GetString("string", 0);
                    _Strings[idx] = new Localized(idx, str);
                } while (csv.Advance());
            }
        }

        #endregion

        #region STATIC_VARIABLES

        /// <summary>
        /// Gets a localization by index.  Returns an error message if it cannot be found.  Sets whether or not to remove
        /// empty lines before loading the array into memory, if the resulting object is used for any array-type function calls.
        /// </summary>
        /// <param name="index">Index of the localized string.</param>
        /// <param name="removeEmptyLines">Whether to remove empty lines when loading as an array.</param>
        /// <returns>The localized instance if it exists, otherwise an error message.</returns>
        internal static Localized Get(int index, bool removeEmptyLines = true)
        {
            // A miss builds a fresh error instance on each call and does not cache it, so the
            // event fires on every lookup of that index.
            if (!_Strings.TryGetValue(index, out Localized loc))
            {
                EventSink.InvokeLocalizationMissing(index, null);
                return new Localized(index, $"LOC_ERR: no localization {index}.", true);
            }
            // Instances are shared, so this changes the setting for every holder. When the value
            // differs from the previous call, the next array access reloads the file.
            loc.RemoveEmptyLinesFromArray = removeEmptyLines;
            return loc;
        }

        /// <summary>
        /// Translates a network packet message into a real string.
        /// </summary>
        /// <param name="msg">Localized message with formatting arguments.</param>
        /// <returns>A string with the message and all arguments substituted in.</returns>
        internal static string Get(LocalizedMessage msg)
        {
            Localized loc = Get(msg.Message);
            if (msg.ArgCount > 0)
            {
                // Arguments go through string.Format only when there are some; with none, any
                // braces in the text are returned as written.
                return loc.AsFormat(msg.Args);
            }
            return loc.AsString();
        }

        #endregion

        #region INSTANCE_PROPERTIES

        /// <summary>
        /// Whether or not to remove empty lines from the string array.
        /// </summary>
        internal bool RemoveEmptyLinesFromArray
        {
            get => _RemoveEmptyLinesFromArray;
            set
            {
                // Only a real change marks the array stale, so repeated Gets with the same flag
                // keep the cached array.
                if (_RemoveEmptyLinesFromArray != value)
                {
                    _RemoveEmptyLinesFromArray = value;
                    _RemoveEmptyLinesChanged = true;
                }
            }
        }

        /// <summary>
        /// Gets a string in the underlying array by index.
        /// </summary>
        /// <param name="index">Index of the string to fetch.</param>
        /// <returns>The string if it exists, otherwise an error message.</returns>
        internal string this[int index] => AsArray(index);

        /// <summary>
        /// Number of elements in the array.
        /// </summary>
        internal int ArrayLength
        {
            get
            {
                LoadAsArray();
                // Gives 0 when the file read produced null.
                return _ValueAsArray?.Length ?? 0;
            }
        }

        #endregion

        #region INSTANCE_CONSTRUCTORS

        /// <summary>
        /// Initializes a new instance of the localized class given its index and string value.  Optionally makes it an error string.
        /// </summary>
        /// <param name="index">Index of the localized string, a unique identifier.</param>
        /// <param name="value">Value of the localized string.</param>
        /// <param name="isError">Whether or not the string reprisents an error.</param>
        internal Localized(int index, string value, bool isError = false)
        {
            _Index = index;
            _IsError = isError;
            // Starts true to match Get's default argument, so a first Get with true does not force
            // a reload.
            _RemoveEmptyLinesFromArray = true;
            _Value = value;
            _ValueAsArray = null;
        }

        #endregion

        #region INSTANCE_METHODS

        /// <summary>
        /// Lazily loads an instance as a string array by indexing on new lines.
        /// </summary>
        private void LoadAsArray()
        {
            if (_ValueAsArray == null || _RemoveEmptyLinesChanged)
            {
                // The string value is used as a file name: a value of help.txt reads
                // localization/help.txt and splits it into lines.
                _ValueAsArray = FileSystem.GetFileStringLines($"localization/{_Value}", _RemoveEmptyLinesFromArray);
                _RemoveEmptyLinesChanged = false;
            }
        }

        /// <summary>
        /// Gets the underlying string value.
        /// </summary>
        /// <returns>The underlying string value.</returns>
        internal string AsString()
        {
            return _Value;
        }

        /// <summary>
        /// Formats the underlying string value with the given arguments.
        /// </summary>
        /// <returns>The formatted string value.</returns>
        internal string AsFormat(params object[] args)
        {
            return string.Format(_Value, args);
        }

        /// <summary>
        /// Gets the string at the given index in the underlying array.
        /// Returns an error message if the index is invalid.
        /// </summary>
        /// <param name="index">The index into the underlying string array.</param>
        internal string AsArray(int index)
        {
            // Error instances never touch the file system; every index returns the error message.
            if (_IsError)
            {
                return _Value;
            }
            LoadAsArray();
            // An out-of-range index reports the missing sub-index and returns a message naming
            // both numbers, such as localization 12 missing subindex 5.
            if (index < 0 || index >= (_ValueAsArray?.Length ?? 0))
            {
                EventSink.InvokeLocalizationMissing(_Index, index);
                return $"LOC_ERR: localization {_Index} missing subindex {index}.";
            }
            return _ValueAsArray[index];
        }

        /// <summary>
        /// Gets the underlying string array.
        /// </summary>
        /// <returns>The underlying string array value.</returns>
        internal string[] AsArray()
        {
            if (_IsError)
            {
                // Returns a one-element array so callers can iterate error results like real ones.
                return new string[] { _Value };
            }
            LoadAsArray();
            return _ValueAsArray;
        }

        /// <summary>
        /// Splits the underlying string (useful for localizations that are of the form: a;b;c where a,b,c are localizations).
        /// </summary>
        /// <param name="separator">Separator for the localization - generally ';'.</param>
        internal string[] Split(params char[] separator)
        {
            // Splits the raw string, not the file lines. Empty parts between adjacent separators
            // are kept.
            return AsString().Split(separator);
        }

        #endregion

        #region CONVERSION_METHODS

        /// <summary>
        /// Gets the underlying string value.
        /// </summary>
        /// <returns>The underlying string value.</returns>
        public override string ToString()
        {
            return _Value;
        }

        /// <summary>
        /// Calls ToString() on the underlying value - useful for String.Format calls.
        /// </summary>
        /// <param name="value">Localized instance to be converted.</param>
        public static implicit operator string(Localized value) => value.ToString();

        #endregion
    }
}
