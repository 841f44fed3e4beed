/*
 * Connects the contracts to syndication, and workflow field values to text. The two extension
 * methods let any contract that converts into an item or a feed produce one in a single call.
 * ToString and FromString are built as a pair, so text written by one reads back through the other
 * when it is given the field's DataType.
 */
using System;
using System.Globalization;
using System.ServiceModel.Syndication;
using SourceCode.Workflow.Client;

namespace SourceCode.Services.DataContracts
{
	/// <summary>
	/// Turns the data contracts into Atom items and feeds, and field values into text and back:
	/// numbers and dates in the invariant culture (dates as ISO 8601), binary values as Base64.
	/// </summary>
	internal static class K2Convert
	{
		public static SyndicationItem ConvertToSyndicationItem<T>(this T value) where T : IConvertible<SyndicationItem>
		{
			// The item is created here, so ConvertInto only has to fill it.
			var item = new SyndicationItem();
			value.ConvertInto(ref item);
			return item;
		}

		public static SyndicationFeed ConvertToSyndicationFeed<T>(this T value) where T : IConvertible<SyndicationFeed>
		{
			// The feed starts out null, so the method returns whatever the contract assigns to the
			// reference; if the contract leaves it unset, the result is null.
			SyndicationFeed feed = null;
			value.ConvertInto(ref feed);
			return feed;
		}

		public static string ToString(object value)
		{
			if (value == null)
				return null;
			// DateTime is tested before IFormattable because DateTime is itself IFormattable; in
			// the opposite order, dates would get the general format instead of the round-trip "o"
			// form.
			if (value is DateTime date)
				return date.ToString("o", CultureInfo.InvariantCulture);
			if (value is byte[] bytes)
				return Convert.ToBase64String(bytes);
			if (value is IFormattable formattable)
				return formattable.ToString(null, CultureInfo.InvariantCulture);
			return value.ToString();
		}

		public static object FromString(string value, DataType type)
		{
			if (value == null)
				return null;

			switch (type)
			{
				case DataType.TypeBoolean:
					return Boolean.Parse(value);
				case DataType.TypeDate:
					// RoundtripKind keeps the Z or offset written by the "o" format, so a UTC date
					// written by ToString comes back with Kind Utc.
					return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				case DataType.TypeDecimal:
					return Decimal.Parse(value, CultureInfo.InvariantCulture);
				case DataType.TypeDouble:
					return Double.Parse(value, CultureInfo.InvariantCulture);
				case DataType.TypeInteger:
					return Int32.Parse(value, CultureInfo.InvariantCulture);
				case DataType.TypeLong:
					return Int64.Parse(value, CultureInfo.InvariantCulture);
				case DataType.TypeBinary:
					return Convert.FromBase64String(value);
				// Text fields, and any type not listed, come back as the unchanged string.
				default:
					return value;
			}
		}
	}
}
