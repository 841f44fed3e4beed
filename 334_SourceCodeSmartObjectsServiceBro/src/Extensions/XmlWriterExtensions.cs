/*
 * Writes attributes, elements and text to an XmlWriter only when a value is present, so missing
 * optional data is simply left out of the output. Each IfNotNull method checks the value before
 * the writer, so a null value returns quietly even when the writer is null. Enum and other struct
 * values are written lower-cased, while Guid, long and bool values go through XmlConvert.
 */
#region Imports

using System;
using System.Xml;

using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;

#endregion

namespace SourceCode.SmartObjects.ServiceBrokerStore.Extensions
{
	internal static class XmlWriterExtensions
	{
		public static void WriteAttribute<T>(this XmlWriter writer, string localName, T value) where T : struct, IComparable
		{
			ValidationExtensions.ThrowIfNull(writer, nameof(writer));

			// Lower-casing turns an enum value Read into "read" and true into "true".
			writer.WriteAttributeString(localName, value.ToString().ToLowerInvariant());
		}

		public static void WriteAttributeIfNotNull(this XmlWriter writer, string localName, Guid? value)
		{
			if (value == null)
				return;

			ValidationExtensions.ThrowIfNull(writer, nameof(writer));

			// XmlConvert gives culture-independent text, so the output does not depend on the
			// current locale.
			writer.WriteAttributeString(localName, XmlConvert.ToString(value.Value));
		}

		public static void WriteAttributeIfNotNull<T>(this XmlWriter writer, string localName, T? value) where T : struct, IComparable
		{
			if (value == null)
				return;

			ValidationExtensions.ThrowIfNull(writer, nameof(writer));

			// ToString on a nullable returns the text of the underlying value, which is then
			// lower-cased like in WriteAttribute.
			writer.WriteAttributeString(localName, value.ToString().ToLowerInvariant());
		}

		public static void WriteAttributeIfNotNull(this XmlWriter writer, string localName, long? value)
		{
			if (value == null)
				return;

			ValidationExtensions.ThrowIfNull(writer, nameof(writer));

			writer.WriteAttributeString(localName, XmlConvert.ToString(value.Value));
		}

		public static void WriteAttributeIfNotNull(this XmlWriter writer, string localName, string value)
		{
			if (value == null)
				return;

			ValidationExtensions.ThrowIfNull(writer, nameof(writer));

			writer.WriteAttributeString(localName, value);
		}

		public static void WriteAttributeIfNotNull(this XmlWriter writer, string localName, string prefix, string value)
		{
			if (value == null)
				return;

			ValidationExtensions.ThrowIfNull(writer, nameof(writer));

			// A null namespace is passed, so the prefix must be resolvable by the writer in the
			// current scope.
			writer.WriteAttributeString(prefix, localName, null, value);
		}

		public static void WriteAttributeIfNotNull(this XmlWriter writer, string localName, bool? value)
		{
			if (value == null)
				return;

			ValidationExtensions.ThrowIfNull(writer, nameof(writer));

			// Writes "true" or "false".
			writer.WriteAttributeString(localName, XmlConvert.ToString(value.Value));
		}

		public static void WriteElementStringIfNotNull(this XmlWriter writer, string localName, string value)
		{
			if (value == null)
				return;

			ValidationExtensions.ThrowIfNull(writer, nameof(writer));

			writer.WriteElementString(localName, value);
		}

		public static void WriteValueIfNotNull(this XmlWriter writer, string value)
		{
			if (value == null)
				return;

			ValidationExtensions.ThrowIfNull(writer, nameof(writer));

			writer.WriteValue(value);
		}
	}
}
