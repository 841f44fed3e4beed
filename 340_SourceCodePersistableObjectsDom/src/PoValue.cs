/*
 * A leaf node holding one raw value, written to XML as text or as a CDATA section after PoConvert
 * turns it into its string form. The explicit operators read the value back as a typed scalar
 * through PoConvert.ChangeType, which also unwraps a value that is itself a PoValue. Non-nullable
 * operators throw ArgumentNullException for a null node. Nullable ones return null only for a null
 * node.
 */
using System;
using System.Xml;

namespace SourceCode.PersistableObjects.Dom
{
	public class PoValue:PoNode
	{

		public object Value
		{
			get;
			set;
		}

		/// <summary>
		/// Chooses between WriteCData and WriteValue in WriteTo, and is carried over by Clone.
		/// </summary>
		public bool IsCData
		{
			get;
			set;
		}

		public PoValue()
		{

		}


		public PoValue(object value)
		{
			Value = value;
		}

		public override void WriteTo(XmlWriter writer)
		{
			// A DateTime becomes the seven-digit fractional format or "min"/"max", a bool becomes
			// "1" or "0", and a byte[] becomes Base64 before it is written.
			string str = PoConvert.ChangeType<string>(Value);

			if(IsCData)
			{
				writer.WriteCData(str);
			}
			else
			{
				// WriteValue escapes markup characters such as < and &, whereas the CDATA branch
				// writes the text unescaped inside the section.
				writer.WriteValue(str);
			}


		}

		/// <summary>
		/// Sets the flag to write the value as XML CData section
		/// </summary>
		/// <returns>Self instance (to enable fluent style code).</returns>
		public PoValue AsCData()
		{
			IsCData = true;
			return this;
		}

		public static explicit operator string(PoValue element)
		{
			// A null node and a null Value both give null, rather than any default text.
			if(element == null || element.Value == null)
			{
				return null;
			}


			return PoConvert.ChangeType<string>(element.Value);
		}


		public static explicit operator bool(PoValue element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			// A string Value goes through PoConvert's rule, so "1" is true and "true" is false; a
			// bool Value is returned as it is.
			return PoConvert.ChangeType<bool>(element.Value);
		}

		public static explicit operator bool?(PoValue element)
		{
			if(element == null)
			{
				return null;
			}
			else
			{
				// A node with a null Value reaches ChangeType<bool>, which returns default(bool),
				// so the result is false, not null.
				return PoConvert.ChangeType<bool>(element.Value);
			}
		}

		public static explicit operator int(PoValue element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			// A null Value gives 0. A string Value is parsed by Convert.ChangeType, so "12" gives
			// 12 and "abc" throws FormatException.
			return PoConvert.ChangeType<int>(element.Value);
		}

		public static explicit operator int?(PoValue element)
		{
			if(element == null)
			{
				return null;
			}
			else
			{
				return PoConvert.ChangeType<int>(element.Value);
			}
		}

		public static explicit operator uint(PoValue element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			return PoConvert.ChangeType<uint>(element.Value);
		}

		public static explicit operator uint?(PoValue element)
		{
			if(element == null)
			{
				return null;
			}
			else
			{
				return PoConvert.ChangeType<uint>(element.Value);
			}
		}

		public static explicit operator long(PoValue element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			return PoConvert.ChangeType<long>(element.Value);
		}

		public static explicit operator long?(PoValue element)
		{
			if(element == null)
			{
				return null;
			}
			else
			{
				return PoConvert.ChangeType<long>(element.Value);
			}
		}

		public static explicit operator ulong(PoValue element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			return PoConvert.ChangeType<ulong>(element.Value);
		}

		public static explicit operator ulong?(PoValue element)
		{
			if(element == null)
			{
				return null;
			}
			else
			{
				return PoConvert.ChangeType<ulong>(element.Value);
			}
		}

		public static explicit operator float(PoValue element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			return PoConvert.ChangeType<float>(element.Value);
		}

		public static explicit operator float?(PoValue element)
		{
			if(element == null)
			{
				return null;
			}
			else
			{
				return PoConvert.ChangeType<float>(element.Value);
			}
		}

		public static explicit operator double(PoValue element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			return PoConvert.ChangeType<double>(element.Value);
		}

		public static explicit operator double?(PoValue element)
		{
			if(element == null)
			{
				return null;
			}
			else
			{
				return PoConvert.ChangeType<double>(element.Value);
			}
		}

		public static explicit operator decimal(PoValue element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			return PoConvert.ChangeType<decimal>(element.Value);
		}

		public static explicit operator decimal?(PoValue element)
		{
			if(element == null)
			{
				return null;
			}
			else
			{
				return PoConvert.ChangeType<decimal>(element.Value);
			}
		}

		public static explicit operator DateTime(PoValue element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			// A string Value must match the fixed format or be "min"/"max"; a DateTime Value
			// passes through unchanged.
			return PoConvert.ChangeType<DateTime>(element.Value);
		}

		public static explicit operator DateTime?(PoValue element)
		{
			if(element == null)
			{
				return null;
			}
			else
			{
				return PoConvert.ChangeType<DateTime>(element.Value);
			}
		}

		public static explicit operator DateTimeOffset(PoValue element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			return PoConvert.ChangeType<DateTimeOffset>(element.Value);
		}

		public static explicit operator DateTimeOffset?(PoValue element)
		{
			if(element == null)
			{
				return null;
			}
			else
			{
				return PoConvert.ChangeType<DateTimeOffset>(element.Value);
			}
		}

		public static explicit operator TimeSpan(PoValue element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			return PoConvert.ChangeType<TimeSpan>(element.Value);
		}

		public static explicit operator TimeSpan?(PoValue element)
		{
			if(element == null)
			{
				return null;
			}
			else
			{
				return PoConvert.ChangeType<TimeSpan>(element.Value);
			}
		}

		public static explicit operator Guid(PoValue element)
		{
			if(element == null)
			{
				throw new ArgumentNullException("element");
			}

			// A string Value is parsed by the Guid constructor; a Guid Value is returned
			// unchanged.
			return PoConvert.ChangeType<Guid>(element.Value);
		}

		public static explicit operator Guid?(PoValue element)
		{
			if(element == null)
			{
				return null;
			}
			else
			{
				return PoConvert.ChangeType<Guid>(element.Value);
			}
		}

		public override object Clone()
		{
			object newValue = this.Value;
			// Clones the value when it implements ICloneable, so a byte[] value gets its own
			// array, and changing the copy's bytes leaves the original intact.
			ICloneable cloneable = newValue as ICloneable;
			if(cloneable != null)
			{
				newValue = cloneable.Clone();
			}

			// IsCData is copied so the clone writes the same way. The clone starts without a
			// parent.
			return new PoValue(newValue)
			{
				IsCData = IsCData
			};
		}
	}

}
