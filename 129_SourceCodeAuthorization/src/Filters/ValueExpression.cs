using System;
using System.Diagnostics;
using System.Globalization;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Authorization.Filters
{
	/// <summary>
	/// Specifies a typed value.
	/// </summary>
	[DebuggerDisplay("{Value} ({ExpressionType})")]
	public class ValueExpression : Expression
	{
		/// <summary>
		/// Holds the boxed constant. The Enum constructor stores the member name as a string rather
		/// than the enum value.
		/// </summary>
		private object _value;

		/// <summary>
		/// Parameterless so that Load or ReadXml can fill the instance.
		/// </summary>
		internal ValueExpression() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ValueExpression"/> class.
		/// </summary>
		/// <param name="value">The value of the <see cref="ValueExpression"/>.</param>
		public ValueExpression(bool value)
			: base(ExpressionType.Boolean) => _value = value;

		/// <summary>
		/// Initializes a new instance of the <see cref="ValueExpression"/> class.
		/// </summary>
		/// <param name="value">The value of the <see cref="ValueExpression"/>.</param>
		public ValueExpression(DateTime value)
			: base(ExpressionType.DateTime) => _value = value;

		/// <summary>
		/// Initializes a new instance of the <see cref="ValueExpression"/> class.
		/// </summary>
		/// <param name="value">The value of the <see cref="ValueExpression"/>.</param>
		public ValueExpression(decimal value)
			: base(ExpressionType.Number) => _value = value;

		/// <summary>
		/// Initializes a new instance of the <see cref="ValueExpression"/> class.
		/// </summary>
		/// <param name="value">The value of the <see cref="ValueExpression"/>.</param>
		public ValueExpression(double value)
			: base(ExpressionType.Number) => _value = value;

		/// <summary>
		/// Initializes a new instance of the <see cref="ValueExpression"/> class.
		/// </summary>
		/// <param name="value">The value of the <see cref="ValueExpression"/>.</param>
		public ValueExpression(float value)
			: base(ExpressionType.Number) => _value = value;

		/// <summary>
		/// Initializes a new instance of the <see cref="ValueExpression"/> class.
		/// </summary>
		/// <param name="value">The value of the <see cref="ValueExpression"/>.</param>
		public ValueExpression(Guid value)
			: base(ExpressionType.Guid) => _value = value;

		/// <summary>
		/// Initializes a new instance of the <see cref="ValueExpression"/> class.
		/// </summary>
		/// <param name="value">The value of the <see cref="ValueExpression"/>.</param>
		public ValueExpression(int value)
			: base(ExpressionType.Number) => _value = value;

		/// <summary>
		/// Initializes a new instance of the <see cref="ValueExpression"/> class.
		/// </summary>
		/// <param name="value">The value of the <see cref="ValueExpression"/>.</param>
		public ValueExpression(long value)
			: base(ExpressionType.Number) => _value = value;

		/// <summary>
		/// Initializes a new instance of the <see cref="ValueExpression"/> class.
		/// </summary>
		/// <param name="value">The value of the <see cref="ValueExpression"/>.</param>
		public ValueExpression(short value)
			: base(ExpressionType.Number) => _value = value;

		/// <summary>
		/// Initializes a new instance of the <see cref="ValueExpression"/> class.
		/// </summary>
		/// <param name="text">The value of the <see cref="ValueExpression"/>.</param>
		public ValueExpression(string text)
			: base(ExpressionType.Text) => _value = text;

		/// <summary>
		/// Initializes a new instance of the <see cref="ValueExpression"/> class.
		/// </summary>
		/// <param name="value">The value of the <see cref="ValueExpression"/>.</param>
		public ValueExpression(Enum value)
			: base(ExpressionType.Text) => _value = (value ?? throw new ArgumentNullException(nameof(value))).ToString();

		/// <summary>
		/// Initializes a new instance of the <see cref="ValueExpression"/> class.
		/// </summary>
		internal ValueExpression(object value, ExpressionType type)
			: base(type) => _value = value;

		/// <inheritdoc/>
		protected override void Dispose(bool disposing)
		{
			// Only an IDisposable value is disposed. Other values are simply released.
			if(disposing && (_value is not null))
			{
				if(_value is IDisposable value)
				{
					value.Dispose();
				}
				_value = null;
			}
		}

		internal override void Load(ArchiveX ax)
		{
			if(ax is null)
			{
				throw new ArgumentNullException(nameof(ax));
			}

			// As with PropertyExpression, the leading record tag (1) has already been consumed
			// before this point.
			ExpressionType = (ExpressionType)ax.GetInt32();
			// The flag lets a null value round-trip without calling GetObject.
			if(ax.GetBool())
			{
				_value = ax.GetObject();
			}
			else
			{
				_value = null;
			}
		}

		internal override void Save(ArchiveX ax)
		{
			if(ax is null)
			{
				throw new ArgumentNullException(nameof(ax));
			}

			// The leading 1 marks this record as a value expression in the stream.
			ax.AddInt32(1);
			ax.AddInt32((int)ExpressionType);
			if(_value is not null)
			{
				ax.AddBool(true);
				ax.AddObject(_value);
			}
			else
			{
				ax.AddBool(false);
			}
		}

		internal override void ReadXml(XmlReader reader)
		{
			if(reader is null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			if(reader.HasAttributes)
			{
				_ = reader.MoveToFirstAttribute();
				do
				{
					switch(reader.Name)
					{
						case "DataType":
							ExpressionType = (ExpressionType)Enum.Parse(typeof(ExpressionType), reader.Value, true);
							break;
					}
				} while(reader.MoveToNextAttribute());

				_ = reader.MoveToElement();
			}

			// Must be captured before ReadStartElement moves past the start tag.
			string name = reader.Name;
			bool empty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if(empty)
			{
				return;
			}

			// After reading XML the value is always a string, whatever DataType says. For example,
			// Number 42 becomes "42".
			_value = reader.ReadString();

			// Skips any nodes that follow the text, up to the closing tag.
			while((reader.NodeType is not XmlNodeType.EndElement) && (reader.Name != name))
			{
				_ = reader.Name;
				reader.Skip();
			}

			reader.ReadEndElement();
		}

		internal override void WriteXml(XmlWriter writer)
		{
			if(writer is null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			writer.WriteAttributeString("DataType", ExpressionType.ToString());
			if(_value is not null)
			{
				// The invariant culture is used, so 1.5 is written as "1.5" on every machine.
				writer.WriteString(Convert.ToString(_value, CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// Gets or sets the value of the <see cref="ValueExpression"/>.
		/// </summary>
		public object Value
		{
			get => _value;
			set => _value = value;
		}
	}
}
