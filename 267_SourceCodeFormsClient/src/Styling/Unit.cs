using System;
using System.Globalization;

using SourceCode.Serialization;

namespace SourceCode.Forms.Client.Styling
{
	/// <summary>
	/// A css length, such as "12px" or "1.5em". A unit with no type (the default) is empty.
	/// </summary>
	public sealed class Unit
	{
		internal Unit()
		{
		}

		/// <summary>
		/// Reads a number and a unit suffix. A bare number is in pixels, whose value is truncated;
		/// null or empty text gives an empty unit.
		/// </summary>
		internal Unit(string text)
		{
			if (String.IsNullOrEmpty(text))
				return;

			string trimmed = text.Trim().ToLowerInvariant();
			int length = 0;
			while (length < trimmed.Length && ("0123456789-.,".IndexOf(trimmed[length]) >= 0))
				length++;

			Value = length > 0 ? double.Parse(trimmed.Substring(0, length), CultureInfo.InvariantCulture) : 0.0;
			Type = GetTypeFromString(trimmed.Substring(length).Trim());
			if (Type == UnitType.Pixel)
				Value = (int)Value;
		}

		public UnitType Type { get; private set; }

		public double Value { get; private set; }

		public bool IsEmpty
		{
			get { return Type == default(UnitType); }
		}

		internal static bool IsNullOrEmpty(Unit unit)
		{
			return unit == null || unit.IsEmpty;
		}

		private static readonly string[] Suffixes = { "px", "pt", "pc", "in", "mm", "cm", "%", "em", "ex" };

		/// <summary>
		/// The suffixes in the order of <see cref="UnitType"/>, which starts at Pixel = 1. An
		/// unknown suffix throws.
		/// </summary>
		private static UnitType GetTypeFromString(string suffix)
		{
			if (suffix.Length == 0)
				return UnitType.Pixel;

			int index = Array.IndexOf(Suffixes, suffix);
			if (index < 0)
				throw new ArgumentOutOfRangeException("suffix");
			return (UnitType)(index + 1);
		}

		internal void Load(ArchiveX ax)
		{
			if (ax == null) throw new ArgumentNullException("ax");

			Type = (UnitType)ax.GetInt32();
			Value = ax.GetDouble();
		}

		internal void Save(ArchiveX ax)
		{
			if (ax == null) throw new ArgumentNullException("ax");

			ax.AddInt32((int)Type);
			ax.AddDouble(Value);
		}

		public override bool Equals(object obj)
		{
			var unit = obj as Unit;
			return unit != null && unit.Type == Type && unit.Value == Value;
		}

		public override int GetHashCode()
		{
			return ((int)Type << 24) ^ Value.GetHashCode();
		}

		/// <summary>
		/// The css text: an empty unit writes nothing, pixels are written without decimals.
		/// </summary>
		public override string ToString()
		{
			if (IsEmpty)
				return String.Empty;

			string number = Type == UnitType.Pixel ? ((int)Value).ToString(CultureInfo.InvariantCulture) : Value.ToString(CultureInfo.InvariantCulture);
			return number + Suffixes[(int)Type - 1];
		}
	}
}
