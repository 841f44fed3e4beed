using System;
using System.Globalization;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime.Styling
{
    /// <summary>
    /// A css length, such as "12px" or "1.5em". A unit with no type (the default) is empty.
    /// </summary>
    internal sealed class Unit
    {
        private static readonly string[] Suffixes = { "px", "pt", "pc", "in", "mm", "cm", "%", "em", "ex" };

        private UnitType _type;
        private double _value;

        internal Unit()
        {
        }

        /// <summary>
        /// Reads a number and a unit suffix. A bare number is in pixels, whose value is truncated;
        /// null or empty text gives an empty unit, and an unknown suffix throws.
        /// </summary>
        internal Unit(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;

            string trimmed = text.Trim().ToLowerInvariant();
            int length = 0;
            while (length < trimmed.Length && "0123456789-.,".IndexOf(trimmed[length]) >= 0)
                length++;

            _value = length > 0 ? double.Parse(trimmed.Substring(0, length), CultureInfo.InvariantCulture) : 0.0;

            string suffix = trimmed.Substring(length).Trim();
            int index = suffix.Length == 0 ? 0 : Array.IndexOf(Suffixes, suffix);
            if (index < 0)
                throw new ArgumentOutOfRangeException("text");

            // UnitType starts at Pixel = 1, in the order of the suffixes.
            _type = (UnitType)(index + 1);
            if (_type == UnitType.Pixel)
                _value = (int)_value;
        }

        public bool IsEmpty { get { return _type == default(UnitType); } }

        internal static bool IsNullOrEmpty(Unit unit)
        {
            return unit == null || unit.IsEmpty;
        }

        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            _type = (UnitType)ax.GetInt32();
            _value = ax.GetDouble();
        }

        internal void Save(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            ax.AddInt32((int)_type);
            ax.AddDouble(_value);
        }

        /// <summary>
        /// Units are equal when their type and value are.
        /// </summary>
        public override bool Equals(object obj)
        {
            var unit = obj as Unit;
            return unit != null && unit._type == _type && unit._value == _value;
        }

        public override int GetHashCode()
        {
            int key = _type.GetHashCode();
            return ((key << 5) + key) ^ _value.GetHashCode();
        }

        /// <summary>
        /// The css text: an empty unit writes nothing, pixels are written without decimals.
        /// </summary>
        public override string ToString()
        {
            if (IsEmpty)
                return string.Empty;

            string number = _type == UnitType.Pixel ? ((int)_value).ToString(CultureInfo.InvariantCulture) : _value.ToString(CultureInfo.InvariantCulture);
            return number + Suffixes[(int)_type - 1];
        }
    }
}
