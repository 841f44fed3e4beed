using System;
using System.Xml;
using SourceCode.Serialization;
using SourceCode.Utilities;

namespace SourceCode.WebDesigner.Management.Filters
{
	/// <summary>Represents an expression that evaluates to a constant value.</summary>
	[System.Diagnostics.DebuggerDisplay("{Value} ({ExpressionType})")]
	public class ValueExpression : Expression
	{
		// Fields
		private object _value;

		// Constructors
		internal ValueExpression() { }

		/// <summary>Initializes a new instance of the <see cref="T:SourceCode.WebDesigner.Management.Filters.ValueExpression"></see> class that represents a <see cref="System.Boolean"></see> value.</summary>
		/// <param name="value">The <see cref="System.Boolean"></see> value to be represented by this <see cref="T:SourceCode.WebDesigner.Management.Filters.ValueExpression"></see>.</param>
		public ValueExpression(bool value)
			: base(ExpressionType.Boolean)
		{
			this._value = value;
		}

		/// <summary>Initializes a new instance of the <see cref="T:SourceCode.WebDesigner.Management.Filters.ValueExpression"></see> class that represents a <see cref="System.DateTime"></see> value.</summary>
		/// <param name="value">The <see cref="System.DateTime"></see> value to be represented by this <see cref="T:SourceCode.WebDesigner.Management.Filters.ValueExpression"></see>.</param>
		public ValueExpression(DateTime value)
			: base(ExpressionType.DateTime)
		{
			this._value = value;
		}

		/// <summary>Initializes a new instance of the <see cref="T:SourceCode.WebDesigner.Management.Filters.ValueExpression"></see> class that represents a <see cref="System.Decimal"></see> value.</summary>
		/// <param name="value">The <see cref="System.Decimal"></see> value to be represented by this <see cref="T:SourceCode.WebDesigner.Management.Filters.ValueExpression"></see>.</param>
		public ValueExpression(decimal value)
			: base(ExpressionType.Number)
		{
			this._value = value;
		}

		/// <summary>Initializes a new instance of the <see cref="T:SourceCode.WebDesigner.Management.Filters.ValueExpression"></see> class that represents a <see cref="System.Double"></see> value.</summary>
		/// <param name="value">The <see cref="System.Double"></see> value to be represented by this <see cref="T:SourceCode.WebDesigner.Management.Filters.ValueExpression"></see>.</param>
		public ValueExpression(double value)
			: base(ExpressionType.Number)
		{
			this._value = value;
		}

		/// <summary>Initializes a new instance of the <see cref="T:SourceCode.WebDesigner.Management.Filters.ValueExpression"></see> class that represents a <see cref="System.Single"></see> value.</summary>
		/// <param name="value">The <see cref="System.Single"></see> value to be represented by this <see cref="T:SourceCode.WebDesigner.Management.Filters.ValueExpression"></see>.</param>
		public ValueExpression(float value)
			: base(ExpressionType.Number)
		{
			this._value = value;
		}

		/// <summary>Initializes a new instance of the <see cref="T:SourceCode.WebDesigner.Management.Filters.ValueExpression"></see> class that represents a <see cref="System.Guid"></see> value.</summary>
		/// <param name="value">The <see cref="System.Guid"></see> value to be represented by this <see cref="T:SourceCode.WebDesigner.Management.Filters.ValueExpression"></see>.</param>
		public ValueExpression(Guid value)
			: base(ExpressionType.Guid)
		{
			this._value = value;
		}

		/// <summary>Initializes a new instance of the <see cref="T:SourceCode.WebDesigner.Management.Filters.ValueExpression"></see> class that represents a <see cref="System.Int32"></see> value.</summary>
		/// <param name="value">The <see cref="System.Int32"></see> value to be represented by this <see cref="T:SourceCode.WebDesigner.Management.Filters.ValueExpression"></see>.</param>
		public ValueExpression(int value)
			: base(ExpressionType.Number)
		{
			this._value = value;
		}

		/// <summary>Initializes a new instance of the <see cref="T:SourceCode.WebDesigner.Management.Filters.ValueExpression"></see> class that represents a <see cref="System.Int64"></see> value.</summary>
		/// <param name="value">The <see cref="System.Int64"></see> value to be represented by this <see cref="T:SourceCode.WebDesigner.Management.Filters.ValueExpression"></see>.</param>
		public ValueExpression(long value)
			: base(ExpressionType.Number)
		{
			this._value = value;
		}

		/// <summary>Initializes a new instance of the <see cref="T:SourceCode.WebDesigner.Management.Filters.ValueExpression"></see> class that represents a <see cref="System.Int16"></see> value.</summary>
		/// <param name="value">The <see cref="System.Int16"></see> value to be represented by this <see cref="T:SourceCode.WebDesigner.Management.Filters.ValueExpression"></see>.</param>
		public ValueExpression(short value)
			: base(ExpressionType.Number)
		{
			this._value = value;
		}

		/// <summary>Initializes a new instance of the <see cref="T:SourceCode.WebDesigner.Management.Filters.ValueExpression"></see> class that represents a <see cref="System.String"></see> value.</summary>
		/// <param name="text">The <see cref="System.String"></see> value to be represented by this <see cref="T:SourceCode.WebDesigner.Management.Filters.ValueExpression"></see>.</param>
		public ValueExpression(string text)
			: base(ExpressionType.Text)
		{
			this._value = text;
		}

		/// <summary>Initializes a new instance of the <see cref="T:SourceCode.WebDesigner.Management.Filters.ValueExpression"></see> class that represents a <see cref="System.Enum"></see> value.</summary>
		/// <param name="value">The <see cref="System.Enum"></see> value to be represented by this <see cref="T:SourceCode.WebDesigner.Management.Filters.ValueExpression"></see>.</param>
		public ValueExpression(Enum value)
			: base(ExpressionType.Text)
		{
			// Enum values are kept as their names, so the expression is typed as text rather than
			// as a number.
			this._value = value.ToString();
		}

		/// <summary>
		/// Used by loaders that already know the type; the value is stored as given, with no check
		/// that it matches the type.
		/// </summary>
		internal ValueExpression(object value, ExpressionType type)
			: base(type)
		{
			this._value = value;
		}

		// Methods
		/// <summary>Disposes all object state owned by this object.</summary>
		/// <param name="disposing">True if the object was called by the user.</param>
		protected override void Dispose(bool disposing)
		{
			// Only an explicit dispose releases the value; a disposable value is disposed here, so
			// it must not be shared with another owner.
			if (disposing && null != this._value)
			{
				if (this._value is IDisposable)
					((IDisposable)this._value).Dispose();
				this._value = null;
			}
		}

		internal override void Load(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			// The archive read here starts at the expression type, so the version number that Save
			// writes first must already have been consumed by the caller.
			this.ExpressionType = (ExpressionType)ax.GetInt32();
			// A false flag restores a null value, matching the flag Save writes when the value is
			// null.
			bool hasValue = ax.GetBool();
			if (hasValue)
				this._value = ax.GetObject();
			else
				this._value = null;
		}

		internal override void Save(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			// Written ahead of the type so readers can tell the layout apart if it ever changes.
			const int versionNumber = 1;

			ax.AddInt32(versionNumber);
			ax.AddInt32((int)this.ExpressionType);
			if (this._value != null)
			{
				ax.AddBool(true);
				ax.AddObject(this._value);
			}
			else
				ax.AddBool(false);
		}

		internal override void ReadXml(XmlReader reader)
		{

			if (reader == null)
				throw new ArgumentNullException("reader");

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					switch (reader.Name)
					{
						case "DataType":
							// Parsing ignores case, so "number" and "Number" both load; an unknown
							// name throws from Enum.Parse.
							this.ExpressionType = (ExpressionType)Enum.Parse(typeof(ExpressionType), reader.GetAttribute("DataType"), true);
							break;
						case "SourceValue":
							// An older attribute form of the value; a child SourceValue element
							// read later overwrites it.
							this._value = reader.Value;
							break;
                        default:
							break;
					}
				}
				while (reader.MoveToNextAttribute());
				// Returns to the element so the IsEmptyElement and ReadStartElement calls below
				// work on the element, not on an attribute.
				reader.MoveToElement();
			}

			string expressionElementName = reader.Name;
			// Captured before ReadStartElement moves the reader, since an empty element has no end
			// tag to consume.
			bool isEmptyExpresion = reader.IsEmptyElement;

			reader.ReadStartElement();
			if (isEmptyExpresion)
				return;

			while (reader.NodeType != XmlNodeType.EndElement && reader.Name != expressionElementName)
			{
				switch (reader.Name)
				{
					case "SourceValue":
						// The value is read back as raw inner XML, always as a string, so non-text
						// values come back as their text form rather than their original type.
						this.Value = reader.ReadInnerXml();
						break;
					default:
						reader.Skip();
						break;
				}
			}
			reader.ReadEndElement();

		}

		internal override void WriteXml(XmlWriter writer)
		{

			if (writer == null)
				throw new ArgumentNullException("writer");

			writer.WriteAttributeString("DataType", this.ExpressionType.ToString());

			if (null != this._value)
			{
				writer.WriteStartElement("SourceValue");
				// Keeps leading and trailing whitespace of the value when it is read back.
				writer.WriteAttributeString("xml", "space", null, "preserve");
				// Written raw, so the text is not escaped; this pairs with ReadInnerXml on the way
				// in.
				writer.WriteRaw(this._value.ToString());
				writer.WriteEndElement();
			}

		}


		// Properties
		/// <summary>Gets or sets the value of this instance.</summary>
		/// <value>An <see cref="T:System.Object"></see> representing the contained value.</value>
		public object Value
		{
			get
			{ return this._value; }
			set
			{ this._value = value; }
		}
	}
}
