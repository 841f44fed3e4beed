/*
 * Turns a ProjectSystem.Reference into a check state for binding: true only when the reference has
 * a non-empty Path and is Resolved, false for every other input and never null; ConvertBack always
 * returns null, so the binding is one-way.
 */
using System;
using System.IO;
using System.Windows.Data;

namespace SourceCode.Workflow.Wizards.References.Project
{
	/// <summary>
	/// Path to Nullable bool converter
	/// </summary>
	public class PathConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			bool? val = false;
			if (value is ProjectSystem.Reference)
			{
				ProjectSystem.Reference reference = value as ProjectSystem.Reference;
				if (!string.IsNullOrEmpty(reference.Path) && reference.Resolved)
					val = true;
			}

			return val;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}

		#endregion
	}
}
