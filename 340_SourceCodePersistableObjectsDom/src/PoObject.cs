/*
 * A named container node that persists as one XML element carrying its type, an optional Guid and
 * its child nodes. Its explicit operators read the element as a scalar. The string operator joins
 * the values returned by Values(), and the other operators parse that string through PoConvert.
 * Non-nullable operators throw ArgumentNullException for a null element. Nullable ones return null
 * for a null element or one with no values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace SourceCode.PersistableObjects.Dom
{
	public class PoObject:PoContainer
	{

		public PoType ObjectType
		{
			get;
			private set;
		}

		public Guid? Guid
		{
			get;
			private set;
		}

		public string Name
		{
			get;
			private set;
		}



		/// <summary>
		/// A null params array becomes a one-element array holding null, so the chained constructor
		/// always receives a non-null sequence.
		/// </summary>
		public PoObject(string name, PoType objectType, Guid? guid, params object[] values)
			: this(name, objectType, guid, (IEnumerable<object>)(values ?? new object[]{ null }))
		{

		}

		public PoObject(string name, PoType objectType, Guid? guid, IEnumerable<object> values)
			: base(values)
		{

			Name = name;
			ObjectType = objectType;
			Guid = guid;
		}

		public override void WriteTo(XmlWriter writer)
		{
			writer.WriteStartElement(Name);

			// All attributes are written before the Guid child and the child nodes, since
			// XmlWriter accepts attributes only before an element's content.
			WriteAttributesTo(writer);

			if(ObjectType != null)
			{
				writer.WriteAttributeString("Type", ObjectType.Type);
				writer.WriteAttributeString("Assembly", (string)ObjectType.Assembly);
			}

			if(Guid != null)
			{
				// The Guid goes out as a child element, not as an attribute, in its default
				// hyphenated text form.
				writer.WriteElementString("Guid", Guid.ToString());
			}
			WriteNodesTo(writer);
			writer.WriteEndElement();

		}

		public override object Clone()
		{
			// CloneValues() supplies the copied children. The name, type and Guid are shared,
			// since PoType can't be changed from outside and Guid is a value.
			return new PoObject(this.Name, this.ObjectType, this.Guid, CloneValues());
		}







		public static explicit operator string(PoObject element)
		{
			if(element == null)
			{
				return null;
			}
			// The builder is created lazily so an element with no values can be told apart from
			// one whose values join to an empty string: the first gives null, the second "".
			StringBuilder builder = null;

			foreach(var value in element.Values())
			{
				if(builder == null)
				{
					builder = new StringBuilder();
				}
				builder.Append(value.Value);
			}

			if(builder == null)
			{
				return null;
			}
			else
			{
				// The text is already a string, so this call returns it unchanged.
				return PoConvert.ChangeType<string>(builder.ToString());
			}
		}


		public static explicit operator bool(PoObject element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			// An element with no values gives a null string, which PoConvert turns into
			// default(bool), so the result is false rather than an exception.
			return PoConvert.ChangeType<bool>((string)element);
		}

		public static explicit operator bool?(PoObject element)
		{
			string val = (string)element;
			if(val == null)
			{
				return null;
			}
			else
			{
				// Non-empty text follows the same rule as the non-nullable operator: "1" gives
				// true, anything else gives false.
				return PoConvert.ChangeType<bool>(val);
			}
		}

		public static explicit operator int(PoObject element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			// With no values the result is 0; text such as "42" is parsed by Convert.ChangeType
			// under the current culture.
			return PoConvert.ChangeType<int>((string)element);
		}

		public static explicit operator int?(PoObject element)
		{
			string val = (string)element;
			if(val == null)
			{
				return null;
			}
			else
			{
				// Only missing text maps to null. An empty string joined from values with no text
				// still reaches the parser and throws FormatException.
				return PoConvert.ChangeType<int>(val);
			}
		}

		public static explicit operator uint(PoObject element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			return PoConvert.ChangeType<uint>((string)element);
		}

		public static explicit operator uint?(PoObject element)
		{
			string val = (string)element;
			if(val == null)
			{
				return null;
			}
			else
			{
				return PoConvert.ChangeType<uint>(val);
			}
		}

		public static explicit operator long(PoObject element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			return PoConvert.ChangeType<long>((string)element);
		}

		public static explicit operator long?(PoObject element)
		{
			string val = (string)element;
			if(val == null)
			{
				return null;
			}
			else
			{
				return PoConvert.ChangeType<long>(val);
			}
		}

		public static explicit operator ulong(PoObject element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			return PoConvert.ChangeType<ulong>((string)element);
		}

		public static explicit operator ulong?(PoObject element)
		{
			string val = (string)element;
			if(val == null)
			{
				return null;
			}
			else
			{
				return PoConvert.ChangeType<ulong>(val);
			}
		}

		public static explicit operator float(PoObject element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			return PoConvert.ChangeType<float>((string)element);
		}

		public static explicit operator float?(PoObject element)
		{
			string val = (string)element;
			if(val == null)
			{
				return null;
			}
			else
			{
				return PoConvert.ChangeType<float>(val);
			}
		}

		public static explicit operator double(PoObject element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			return PoConvert.ChangeType<double>((string)element);
		}

		public static explicit operator double?(PoObject element)
		{
			string val = (string)element;
			if(val == null)
			{
				return null;
			}
			else
			{
				return PoConvert.ChangeType<double>(val);
			}
		}

		public static explicit operator decimal(PoObject element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			return PoConvert.ChangeType<decimal>((string)element);
		}

		public static explicit operator decimal?(PoObject element)
		{
			string val = (string)element;
			if(val == null)
			{
				return null;
			}
			else
			{
				return PoConvert.ChangeType<decimal>(val);
			}
		}

		public static explicit operator DateTime(PoObject element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			// The text must be in the fixed seven-digit fractional format, or be the "min" or
			// "max" marker that PoConvert writes.
			return PoConvert.ChangeType<DateTime>((string)element);
		}

		public static explicit operator DateTime?(PoObject element)
		{
			string val = (string)element;
			if(val == null)
			{
				return null;
			}
			else
			{
				return PoConvert.ChangeType<DateTime>(val);
			}
		}

		public static explicit operator DateTimeOffset(PoObject element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			// DateTimeOffset has no dedicated branch in PoConvert, so the text is handed to
			// Convert.ChangeType.
			return PoConvert.ChangeType<DateTimeOffset>((string)element);
		}

		public static explicit operator DateTimeOffset?(PoObject element)
		{
			string val = (string)element;
			if(val == null)
			{
				return null;
			}
			else
			{
				return PoConvert.ChangeType<DateTimeOffset>(val);
			}
		}

		public static explicit operator TimeSpan(PoObject element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			return PoConvert.ChangeType<TimeSpan>((string)element);
		}

		public static explicit operator TimeSpan?(PoObject element)
		{
			string val = (string)element;
			if(val == null)
			{
				return null;
			}
			else
			{
				return PoConvert.ChangeType<TimeSpan>(val);
			}
		}

		public static explicit operator Guid(PoObject element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			// The text is passed to the Guid constructor, which accepts the standard Guid string
			// formats.
			return PoConvert.ChangeType<Guid>((string)element);
		}

		public static explicit operator Guid?(PoObject element)
		{
			string val = (string)element;
			if(val == null)
			{
				return null;
			}
			else
			{
				return PoConvert.ChangeType<Guid>(val);
			}
		}
	}
}
