/*
 * Represents a literal filter operand whose value is either a single object, such as text, a
 * number or a GUID, or a nested list of expressions kept inside a SourceValue wrapper. The typed
 * constructors fix ExpressionType from the CLR type, and the archive and XML methods move that
 * state in and out, with _hasItems choosing between the object and the nested list. Value reports
 * the nested list as XML text while items exist, and setting it drops them.
 */
namespace SourceCode.Forms.Client.Filters
{
	using System;
	using System.Diagnostics;
	using System.Text;
	using System.Xml;

	[DebuggerDisplay("{Value} ({ExpressionType})")]
	public class ValueExpression : Expression
	{
		/// <summary>
		/// _value has meaning only while _hasItems is false; _hasSourceValue records that the value
		/// sat in a SourceValue child element and makes WriteXml wrap it the same way.
		/// </summary>
		object _value;
		ExpressionCollection _items;
		bool _hasItems;
		bool _hasSourceValue;
		string _nodeName = "Item";

		internal ValueExpression()
		{
		}

		public ValueExpression(bool value)
			: base(ExpressionType.Boolean)
		{
			_value = value;
		}

		public ValueExpression(DateTime value)
			: base(ExpressionType.DateTime)
		{
			_value = value;
		}

		public ValueExpression(decimal value)
			: base(ExpressionType.Number)
		{
			_value = value;
		}

		public ValueExpression(double value)
			: base(ExpressionType.Number)
		{
			_value = value;
		}

		public ValueExpression(float value)
			: base(ExpressionType.Number)
		{
			_value = value;
		}

		public ValueExpression(Guid value)
			: base(ExpressionType.Guid)
		{
			_value = value;
		}

		public ValueExpression(int value)
			: base(ExpressionType.Number)
		{
			_value = value;
		}

		public ValueExpression(long value)
			: base(ExpressionType.Number)
		{
			_value = value;
		}

		public ValueExpression(short value)
			: base(ExpressionType.Number)
		{
			_value = value;
		}

		public ValueExpression(string text)
			: base(ExpressionType.Text)
		{
			_value = text;
		}

		/// <summary>
		/// Enum values are stored as their member name, so ValueExpression(DayOfWeek.Monday) holds
		/// the string "Monday" typed Text.
		/// </summary>
		public ValueExpression(Enum value)
			: base(ExpressionType.Text)
		{
			_value = value.ToString();
		}

		internal ValueExpression(object value, ExpressionType type)
			: base(type)
		{
			_value = value;
		}

		/// <summary>
		/// Mirrors Save after its leading number: the type, the two flags, then either the nested
		/// items or a boolean saying whether an object follows, so a null value comes back as null.
		/// </summary>
		internal override void Load(SourceCode.Serialization.ArchiveX ax)
		{
			ThrowHelper.CheckNull(nameof(ax), ax);

			ExpressionType = (ExpressionType)ax.GetInt32();
			_hasSourceValue = ax.GetBool();
			_hasItems = ax.GetBool();

			if (_hasItems)
			{
				_items = new ExpressionCollection();
				_items.Load(ax);
			}
			else if (ax.GetBool())
			{
				_value = ax.GetObject();
			}
			else
				_value = null;
		}

		internal override void Save(SourceCode.Serialization.ArchiveX ax)
		{
			ThrowHelper.CheckNull(nameof(ax), ax);
			// The fixed 1 is written first and is not read back by Load.
			ax.AddInt32(1);
			ax.AddInt32((int)ExpressionType);
			ax.AddBool(_hasSourceValue);
			ax.AddBool(_hasItems);

			if (_hasItems)
				_items.Save(ax);
			else if (_value != null)
			{
				ax.AddBool(true);
				ax.AddObject(_value);
			}
			else
				ax.AddBool(false);
		}

		/// <summary>
		/// Reads either plain text content or a SourceValue child; for example &lt;Item
		/// DataType="Text"&gt;abc&lt;/Item&gt; gives "abc" with _hasSourceValue false, while
		/// &lt;Item&gt;&lt;SourceValue&gt;abc&lt;/SourceValue&gt;&lt;/Item&gt; gives "abc" with it
		/// true.
		/// </summary>
		internal override void ReadXml(XmlReader reader)
		{
			ThrowHelper.CheckNull(nameof(reader), reader);

			_nodeName = reader.Name;
			_hasItems = false;
			_hasSourceValue = false;
			_value = null;

			if (_items != null)
				_items.Clear();

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					switch (reader.Name)
					{
						case "DataType":
							ExpressionType = (ExpressionType)Enum.Parse(typeof(ExpressionType), reader.GetAttribute("DataType"), true);
							break;

						case "SourceValue":
							_value = reader.Value;
							break;
					}
				}
				while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}

			string nodeName = reader.Name;
			bool isEmpty = reader.IsEmptyElement;

			reader.ReadStartElement();

			// An empty element stops here, leaving the SourceValue attribute's text, or null, as
			// the value.
			if (isEmpty) return;

			var builder = new StringBuilder();
			while (!isEmpty && (reader.NodeType != XmlNodeType.EndElement || reader.Name != nodeName))
			{
				switch (reader.Name)
				{
					case "SourceValue":
						_hasSourceValue = true;
						_value = string.Empty;
						isEmpty = reader.IsEmptyElement;
						reader.ReadStartElement();

						if (!isEmpty)
						{
							while (reader.NodeType != XmlNodeType.EndElement)
							{
								switch (reader.Name)
								{
									case "Source":
									case "Item":
										var expression = Expression.FromXml(reader);
										if (expression != null)
										{
											Items.Add(expression);
											_hasItems = true;
										}
										break;

									default:
										if (!_hasItems && (reader.NodeType == XmlNodeType.CDATA || reader.NodeType == XmlNodeType.Text ||
														   reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.SignificantWhitespace))
										{
											builder.Append(reader.ReadString());
										}
										else
											reader.Skip();
										break;
								}
							}

							// Once nested items exist, any text beside them is dropped; setting
							// builder to null stops the check after the outer loop from
							// overwriting this value.
							_value = _hasItems ? null : builder.ToString();
							builder = null;
							reader.ReadEndElement();
						}
						break;

					default:
						if (!_hasSourceValue && (reader.NodeType == XmlNodeType.CDATA || reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.Whitespace))
						{
							builder.Append(reader.ReadString());
						}
						else
							reader.Skip();
						break;
				}
			}

			if (!_hasSourceValue && builder != null)
				_value = builder.ToString();

			reader.ReadEndElement();
		}

		internal override void WriteXml(XmlWriter writer)
		{
			ThrowHelper.CheckNull(nameof(writer), writer);

			writer.WriteAttributeString("SourceType", "Value");
			writer.WriteAttributeString("DataType", ExpressionType.ToString());

			if (_hasSourceValue)
			{
				writer.WriteStartElement("SourceValue");
				// xml:space="preserve" marks the inner text so that readers keep its whitespace,
				// which ReadXml collects as Whitespace nodes as well.
				writer.WriteAttributeString("xml", "space", null, "preserve");

				if (_hasItems)
					_items.WriteXml(writer);
				else if (_value != null)
					writer.WriteValue(_value.ToString());

				writer.WriteEndElement();
			}
			else if (_value != null)
				writer.WriteValue(_value.ToString());
		}

		internal override void Translate(Func<string, string> translate)
		{
			var text = _value as string;

			// translate receives the string value, or null when a SourceValue element was read but
			// the value is not a string.
			if (_hasSourceValue || text != null)
				_value = translate(text);

			// Only a single nested item that is itself a ValueExpression is translated; other
			// nested shapes are left as they are.
			if (_hasItems && _items.Count == 1)
			{
				var propExpress = _items[0] as ValueExpression;
				propExpress?.Translate(translate);
			}
		}

		internal string NodeName
		{
			get => _nodeName;
			set => _nodeName = value;
		}

		public object Value
		{
			get
			{
				// With nested items the getter returns their XML, built anew on each call, instead
				// of _value.
				if (_hasItems)
				{
					var builder = new StringBuilder();
					using (XmlWriter writer = XmlHelper.CreateXmlWriter(builder))
					{
						Items.WriteXml(writer);
					}
					return builder.ToString();
				}

				return _value;
			}
			set
			{
				_value = value;
				_hasItems = false;
				if (_items != null)
					_items.Clear();
			}
		}

		internal ExpressionCollection Items
		{
			get
			{
				// Created on first use so that ReadXml can add nested items without a separate
				// setup step.
				if (_items == null)
					_items = new ExpressionCollection();

				return _items;
			}
		}
	}
}
