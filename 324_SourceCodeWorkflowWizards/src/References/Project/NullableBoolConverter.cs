/*
 * Converts between bool and nullable bool for bindings: Convert maps a bool to true or false and
 * anything else, including null, to null; ConvertBack returns true only for a true input, so null
 * or non-bool values become false.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;

namespace SourceCode.Workflow.Wizards.References.Project
{
	/// <summary>
	/// Nullable bool converter
	/// </summary>
	public class NullableBoolConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            bool? val = null;
			
			if (value is bool)
			{
				bool valBool = (bool)value;

				if (valBool)
					val = true;
				else
					val = false;
			}
            return val;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			bool val = false;

			if (value is bool?)
			{
				bool? valBool = (bool?)value;

				if (valBool.GetValueOrDefault())
					val = true;
				else
					val = false;
			}

			return val;
		}

		#endregion
	}
}
