namespace SourceCode.Forms.Authoring.Styling
{
	using System;
	using System.Collections;
	using System.Globalization;

	/// <summary>
	/// A unit of display measurement.
	/// </summary>
	public sealed class Unit : BaseObject
	{
		#region Private Members
		private UnitType _type;
		private double _value;
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Unit"/> class.
		/// </summary>
		public Unit()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Unit"/> class.
		/// </summary>
		/// <param name="text">The text.</param>
		public Unit(string text)
			: this(text, CultureInfo.InvariantCulture)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Unit"/> class.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="culture">The culture.</param>
		public Unit(string text, CultureInfo culture)
			: this(text, (IFormatProvider)culture)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Unit"/> class.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="formatProvider">The format provider.</param>
		public Unit(string text, IFormatProvider formatProvider)
		{
			// Null or empty text leaves the unit as type Zero with value 0, which IsEmpty reports
			// as empty and ToString writes as an empty string.
			double value = 0.0;
			UnitType type = UnitType.Zero;

			if (!string.IsNullOrEmpty(text))
			{
				// The text is trimmed and lower-cased first, so " 12PX " parses the same as
				// "12px"; unit suffixes are matched only in lower case below.
				string sTrimed = text.Trim().ToLower(CultureInfo.InvariantCulture);
				int sLength = sTrimed.Length;
				int i = -1;
				// Scans the leading run of digits, '-', '.' and ',' and records its last index in
				// i; for "12.5pt" the run is "12.5", so i is 3 and "pt" is the suffix.
				for (int n = 0; n < sLength; n++)
				{
					char c = sTrimed[n];
					if ((((c >= '0') && (c <= '9')) || (c == '-')) || ((c == '.') || (c == ',')))
					{
						i = n;
					}
					else
					{
						break;
					}
				}
				// When the text has no leading number (i stays -1), the value stays 0.0 and only
				// the suffix is read; a malformed run such as "1-2" makes double.Parse throw.
				if (i >= 0)
				{
					value = double.Parse(sTrimed.Substring(0, i + 1), formatProvider);
				}
				// Text that is all number, such as "12", has no suffix and is taken as pixels.
				if (i < (sLength - 1))
				{
					type = GetTypeFromString(sTrimed.Substring(i + 1).Trim());
				}
				else
				{
					type = UnitType.Pixel;
				}
				// Pixel values are truncated toward zero, so "12.9px" is stored as 12 and "-3.7"
				// as -3.
				if (type == UnitType.Pixel)
				{
					value = (int)value;
				}
				// Values must fit the range of a short (-32768 to 32767); the same bound is
				// enforced by the other constructor and by the Value setter.
				if (((value < short.MinValue) || (value > short.MaxValue)))
				{
					throw new ArgumentOutOfRangeException("value");
				}
			}
			this.Type = type;
			this.Value = value;
			// A freshly parsed unit starts unmodified, even though setting Type and Value above
			// raises change notifications.
			this.SetModified(false);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Unit"/> class.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="type">The type.</param>
		public Unit(double value, UnitType type)
		{
			if (value < short.MinValue || value > short.MaxValue)
			{
				throw new ArgumentOutOfRangeException("value");
			}

			this.Type = type;
			this.Value = value;
			this.SetModified(false);
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>The type.</value>
		public UnitType Type
		{
			get
			{
				return this._type;
			}

			set
			{
				this.OnNotifyPropertyChanged("Type", ref this._type, value);
			}
		}

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>The value.</value>
		public double Value
		{
			get
			{
				return this._value;
			}

			set
			{
				if (value < short.MinValue || value > short.MaxValue)
				{
					throw new ArgumentOutOfRangeException("value");
				}

				this.OnNotifyPropertyChanged("Value", ref this._value, value);
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is empty.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is empty; otherwise, <c>false</c>.
		/// </value>
		public bool IsEmpty
		{
			get
			{
				// Emptiness depends only on the type, so a unit of type Zero is empty whatever its
				// value.
				return this._type == UnitType.Zero;
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Determines whether the specified <see cref="Object"/> is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="Object"/> to compare with this instance.</param>
		/// <returns>
		/// <c>true</c> if the specified <see cref="Object"/> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			var unit = obj as Unit;
			if (unit == null)
			{
				return false;
			}

			return (unit._type == this._type) && (unit._value == this._value);
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>
		/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
		/// </returns>
		public override int GetHashCode()
		{
			// Mixes type and value as key*33 XOR value hash, keeping it consistent with Equals,
			// which compares both fields.
			int key = this._type.GetHashCode();
			int value = this._value.GetHashCode();
			return (((key << 5) + key) ^ value);
		}

		internal static string GetStringFromType(UnitType type)
		{
			switch (type)
			{
				case UnitType.Pixel:
					return "px";

				case UnitType.Point:
					return "pt";

				case UnitType.Pica:
					return "pc";

				case UnitType.Inch:
					return "in";

				case UnitType.Mm:
					return "mm";

				case UnitType.Cm:
					return "cm";

				case UnitType.Percentage:
					return "%";

				case UnitType.Em:
					return "em";

				case UnitType.Ex:
					return "ex";

				default:
					return String.Empty;
			}
		}

		/// <summary>
		/// Matching is exact and case-sensitive, so callers must pass lower-case text; an unknown
		/// suffix such as "vw" throws.
		/// </summary>
		internal static UnitType GetTypeFromString(string value)
		{
			// An empty suffix counts as pixels, which matches the constructor's handling of bare
			// numbers.
			if (string.IsNullOrEmpty(value))
			{
				return UnitType.Pixel;
			}

			if (value.Equals("px"))
			{
				return UnitType.Pixel;
			}
			if (value.Equals("pt"))
			{
				return UnitType.Point;
			}
			if (value.Equals("%"))
			{
				return UnitType.Percentage;
			}
			if (value.Equals("pc"))
			{
				return UnitType.Pica;
			}
			if (value.Equals("in"))
			{
				return UnitType.Inch;
			}
			if (value.Equals("mm"))
			{
				return UnitType.Mm;
			}
			if (value.Equals("cm"))
			{
				return UnitType.Cm;
			}
			if (value.Equals("em"))
			{
				return UnitType.Em;
			}
			if (value.Equals("ex"))
			{
				return UnitType.Ex;
			}

			throw new ArgumentOutOfRangeException("value");
		}

		/// <summary>
		/// Converts this <see cref="Unit"/> to its equivalent string representation using the invariant culture.
		/// </summary>
		/// <returns>The string representation of this instance.</returns>
		public override string ToString()
		{
			return this.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Converts this <see cref="Unit"/> to its equivalent string representation using the specified culture.
		/// </summary>
		/// <param name="culture">An object that supplies culture-specific formatting information.</param>
		/// <returns>The string representation of this instance as specified by culture.</returns>
		public string ToString(CultureInfo culture)
		{
			return this.ToString((IFormatProvider)culture);
		}

		private string ToString(IFormatProvider formatProvider)
		{
			// Empty units write nothing, so a round trip through the string constructor gives back
			// a Zero unit.
			if (this.IsEmpty)
			{
				return string.Empty;
			}
			string str;

			// Pixels are written without decimals, and other types use the provider's default
			// double format; 12.5pt gives "12.5pt", while 12px gives "12px".
			if (this._type == UnitType.Pixel)
			{
				str = ((int)this._value).ToString(formatProvider);
			}
			else
			{
				str = ((double)this._value).ToString(formatProvider);
			}

			return (str + Unit.GetStringFromType(this._type));
		}

		/// <summary>
		/// Parses a <see cref="Unit"/> from its equivalent string using the invariant culture.
		/// </summary>
		/// <param name="value">The string representation of the value.</param>
		/// <returns>A <see cref="Unit"/> equal to the parsed value.</returns>
		public static Unit Parse(string value)
		{
			return Unit.Parse(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Parses a <see cref="Unit"/> from its equivalent string using the specified culture. 
		/// </summary>
		/// <param name="value">The string representation of the value.</param>
		/// <param name="culture">An object that supplies culture-specific formatting information.</param>
		/// <returns>A <see cref="Unit"/> equal to the parsed value.</returns>
		public static Unit Parse(string value, CultureInfo culture)
		{
			return Unit.Parse(value, (IFormatProvider)culture);
		}

		/// <summary>
		/// Parses a <see cref="Unit"/> from its equivalent string using the specified format provider. 
		/// </summary>
		/// <param name="value">The string representation of the value.</param>
		/// <param name="formatProvider">An object that supplies culture-specific formatting information.</param>
		/// <returns>A <see cref="Unit"/> equal to the parsed value.</returns>
		public static Unit Parse(string value, IFormatProvider formatProvider)
		{
			return new Unit(value, formatProvider);
		}
		#endregion

		#region BaseObject Members

		/// <summary>
		/// Overridden by derived classes to provide a list of BaseObjects
		/// on which Clean should be called. Returning null prevents cascading.
		/// </summary>
		protected override IEnumerable ContainedList
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Called after the object is loaded.
		/// </summary>
		/// <param name="content">The serialization info that represents the class.</param>
		protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("Type"))
			{
				// Type is restored before Value; Value still goes through the range-checked
				// setter, so an out-of-range stored number throws.
				this.Type = EnumParser<UnitType>.Parse(content.GetPropertyAsString("Type"), true);
			}

			if (content.HasProperty("Value"))
			{
				this.Value = content.GetPropertyAsDouble("Value");
			}
		}

		/// <summary>
		/// Performs the custom serialization of the class using the supplied serialization info.
		/// </summary>
		/// <param name="content">The serialization info that represents the class.</param>
		protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
		{
			base.OnSave(content);

			content.SetProperty("Type", this.Type.ToString());
			content.SetProperty("Value", this.Value);
		}

		/// <summary>
		/// Creates a deep copy of this instance.
		/// </summary>
		/// <typeparam name="T">The subtype of PersistableObject to clone.</typeparam>
		/// <returns>A copy of this instance.</returns>
		public override T Clone<T>()
		{
			var instance = base.Clone<Unit>();
			// The fields are copied directly so the clone raises no change notifications.
			instance._type = _type;
			instance._value = _value;

			return instance as T;
		}
		#endregion
	}
}
