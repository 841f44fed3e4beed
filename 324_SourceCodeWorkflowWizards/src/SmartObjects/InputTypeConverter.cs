using System;
using System.Globalization;
using System.Windows.Data;

namespace SourceCode.Workflow.Wizards.SmartObjects
{
	/// <summary>
	/// Converts a boolean input flag to its display text and back.
	/// </summary>
	internal class InputTypeConverter : IValueConverter
	{
		/// <summary>
		/// true gives "Parameter" and false gives "Property". Null passes through in both
		/// directions.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
				return null;

			// A set flag marks a parameter, otherwise the input is a property.
			return (bool)value ? "Parameter" : "Property";
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
				return null;

			// Any string other than "Parameter" converts back to false.
			return (string)value == "Parameter";
		}
	}
}
