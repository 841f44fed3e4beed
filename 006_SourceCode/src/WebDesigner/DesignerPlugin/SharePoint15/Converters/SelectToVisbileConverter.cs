/*
 * Converts a boolean binding value into Visible or Collapsed, in one direction only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Converters
{
    public class SelectToVisbileConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Parses the value's text, so True shows the element and False collapses it; a null or
            // non-boolean value throws.
            if (bool.Parse(value.ToString()))
                return Visibility.Visible;
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
