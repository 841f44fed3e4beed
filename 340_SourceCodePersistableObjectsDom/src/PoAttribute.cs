using System;
using System.Xml;

namespace SourceCode.PersistableObjects.Dom
{
    /// <summary>
    /// Represents an identifying characteristic of an element.
    /// </summary>
    public class PoAttribute : PoNode
    {
        /// <summary>
        /// Gets the name of the attribute.
        /// </summary>
        /// <value>The name of the attribute.</value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets the value of the attribute.
        /// </summary>
        /// <value>The value of the attribute.</value>
        public object Value { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PoAttribute"/> class.
        /// </summary>
        /// <param name="name">The name of the attribute.</param>
        public PoAttribute(string name)
        {
            // Name is required because WriteTo uses it as the XML attribute name. Value may be
            // null.
            if (name == null)
                throw new ArgumentNullException("name");

            Name = name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PoAttribute"/> class.
        /// </summary>
        /// <param name="name">The name of the attribute.</param>
        public PoAttribute(string name, object value)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            Name = name;
            Value = value;
        }

        /// <summary>
        /// Outputs a representation of the current <see cref="PoNode"/> in XML format.
        /// </summary>
        /// <param name="writer">The <see cref="XmlWriter"/> used to write the XML output.</param>
        public override void WriteTo(XmlWriter writer)
        {
            // Value is written through the string conversion, so a null Value passes null to
            // WriteAttributeString.
            writer.WriteAttributeString(Name, (string)this);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.String" />.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute" /> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        public static explicit operator string(PoAttribute element)
        {
            // A null attribute or a null Value gives null. Any other Value is converted to text by
            // PoConvert.
            if (element == null || element.Value == null)
                return null;

            return PoConvert.ChangeType<string>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.Boolean" />.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute" /> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        /// <exception cref="System.ArgumentNullException">element</exception>
        public static explicit operator bool(PoAttribute element)
        {
            // The non-nullable conversions reject a null attribute because no value of the target
            // type can stand for it. A null Value is still passed to PoConvert, and what comes
            // back is up to PoConvert.
            if (element == null)
                throw new ArgumentNullException("element");

            return PoConvert.ChangeType<bool>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.Nullable">System.Boolean</see>.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute"/> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        public static explicit operator bool?(PoAttribute element)
        {
            // Only a missing attribute maps to null here. An attribute that exists with a null
            // Value still goes through ChangeType<bool>, so it is converted as a plain bool would
            // be rather than becoming null.
            if (element == null)
                return null;

            return PoConvert.ChangeType<bool>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.Int32" />.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute" /> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        /// <exception cref="System.ArgumentNullException">element</exception>
        public static explicit operator int(PoAttribute element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return PoConvert.ChangeType<int>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.Nullable">System.Int32</see>.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute"/> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        public static explicit operator int?(PoAttribute element)
        {
            // As with bool?, only a null attribute yields null. The Value itself is converted to a
            // non-nullable int and then wrapped.
            if (element == null)
                return null;

            return PoConvert.ChangeType<int>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.UInt32" />.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute" /> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        /// <exception cref="System.ArgumentNullException">element</exception>
        public static explicit operator uint(PoAttribute element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return PoConvert.ChangeType<uint>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.Nullable">System.UInt32</see>.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute"/> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        public static explicit operator uint?(PoAttribute element)
        {
            // Only a null attribute yields null. A present attribute is converted as uint and then
            // wrapped.
            if (element == null)
                return null;

            return PoConvert.ChangeType<uint>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.Int64" />.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute" /> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        /// <exception cref="System.ArgumentNullException">element</exception>
        public static explicit operator long(PoAttribute element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return PoConvert.ChangeType<long>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.Nullable">System.Int64</see>.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute"/> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        public static explicit operator long?(PoAttribute element)
        {
            // Only a null attribute yields null. A present attribute is converted as long and then
            // wrapped.
            if (element == null)
                return null;

            return PoConvert.ChangeType<long>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.UInt64" />.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute" /> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        /// <exception cref="System.ArgumentNullException">element</exception>
        public static explicit operator ulong(PoAttribute element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return PoConvert.ChangeType<ulong>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.Nullable">System.UInt64</see>.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute"/> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        public static explicit operator ulong?(PoAttribute element)
        {
            // Only a null attribute yields null. A present attribute is converted as ulong and
            // then wrapped.
            if (element == null)
                return null;

            return PoConvert.ChangeType<ulong>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.Single" />.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute" /> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        /// <exception cref="System.ArgumentNullException">element</exception>
        public static explicit operator float(PoAttribute element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return PoConvert.ChangeType<float>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.Nullable">System.Single</see>.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute"/> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        public static explicit operator float?(PoAttribute element)
        {
            // Only a null attribute yields null. A present attribute is converted as float and
            // then wrapped.
            if (element == null)
                return null;

            return PoConvert.ChangeType<float>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.Double" />.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute" /> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        /// <exception cref="System.ArgumentNullException">element</exception>
        public static explicit operator double(PoAttribute element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return PoConvert.ChangeType<double>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.Nullable">System.Double</see>.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute"/> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        public static explicit operator double?(PoAttribute element)
        {
            // Only a null attribute yields null. A present attribute is converted as double and
            // then wrapped.
            if (element == null)
                return null;

            return PoConvert.ChangeType<double>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.Decimal" />.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute" /> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        /// <exception cref="System.ArgumentNullException">element</exception>
        public static explicit operator decimal(PoAttribute element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return PoConvert.ChangeType<decimal>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.Nullable">System.Decimal</see>.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute"/> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        public static explicit operator decimal?(PoAttribute element)
        {
            // Only a null attribute yields null. A present attribute is converted as decimal and
            // then wrapped.
            if (element == null)
                return null;

            return PoConvert.ChangeType<decimal>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.DateTime" />.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute" /> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        /// <exception cref="System.ArgumentNullException">element</exception>
        public static explicit operator DateTime(PoAttribute element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return PoConvert.ChangeType<DateTime>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.Nullable">System.DateTime</see>.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute"/> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        public static explicit operator DateTime?(PoAttribute element)
        {
            // Only a null attribute yields null. A present attribute is converted as DateTime and
            // then wrapped.
            if (element == null)
                return null;

            return PoConvert.ChangeType<DateTime>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.DateTimeOffset" />.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute" /> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        /// <exception cref="System.ArgumentNullException">element</exception>
        public static explicit operator DateTimeOffset(PoAttribute element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return PoConvert.ChangeType<DateTimeOffset>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.Nullable">System.DateTimeOffset</see>.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute"/> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        public static explicit operator DateTimeOffset?(PoAttribute element)
        {
            // Only a null attribute yields null. A present attribute is converted as
            // DateTimeOffset and then wrapped.
            if (element == null)
                return null;

            return PoConvert.ChangeType<DateTimeOffset>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.TimeSpan" />.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute" /> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        /// <exception cref="System.ArgumentNullException">element</exception>
        public static explicit operator TimeSpan(PoAttribute element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return PoConvert.ChangeType<TimeSpan>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.Nullable">System.TimeSpan</see>.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute"/> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        public static explicit operator TimeSpan?(PoAttribute element)
        {
            // Only a null attribute yields null. A present attribute is converted as TimeSpan and
            // then wrapped.
            if (element == null)
                return null;

            return PoConvert.ChangeType<TimeSpan>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.Guid" />.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute" /> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        /// <exception cref="System.ArgumentNullException">element</exception>
        public static explicit operator Guid(PoAttribute element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return PoConvert.ChangeType<Guid>(element.Value);
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="PoAttribute" /> to <see cref="System.Nullable">System.Guid</see>.
        /// </summary>
        /// <param name="element">The <see cref="PoAttribute"/> containing the value to convert.</param>
        /// <returns>The converted result.</returns>
        public static explicit operator Guid?(PoAttribute element)
        {
            // Only a null attribute yields null. A present attribute is converted as Guid and then
            // wrapped.
            if (element == null)
                return null;

            return PoConvert.ChangeType<Guid>(element.Value);
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public override object Clone()
        {
            // Strings and boxed value types are kept as they are. Only a Value that implements
            // ICloneable is copied, and how deep that copy goes depends on its own Clone.
            object clonedValue = Value;

            var cloneable = Value as ICloneable;
            if (cloneable != null)
                clonedValue = cloneable.Clone();

            // Name is reused unchanged. The clone goes through the two-argument constructor, so
            // its name is non-null just like the source's.
            return new PoAttribute(Name, clonedValue);
        }
    }
}
