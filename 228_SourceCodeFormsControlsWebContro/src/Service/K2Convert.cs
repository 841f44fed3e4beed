using System;
using System.Globalization;
using System.ServiceModel.Syndication;

namespace SourceCode.Forms.Controls.Web.ControlPack.Service
{
	/// <summary>
	/// Turns the service's data classes into Atom items, and field values into text (formattable values
	/// in the invariant culture).
	/// </summary>
	internal static class K2Convert
	{
		public static SyndicationItem ConvertToSyndicationItem<T>(T value) where T : IConvertible<SyndicationItem>
		{
			var item = new SyndicationItem();
			value.ConvertInto(ref item);
			return item;
		}

		public static string ToString(object value)
		{
			if (value == null)
				return null;
			if (value is IFormattable formattable)
				return formattable.ToString(null, CultureInfo.InvariantCulture);
			return value.ToString();
		}
	}
}
