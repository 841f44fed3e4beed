/*
 * A binding converter that shows the ViewAuditTrail resource text for a Data item that has audit
 * values, and an empty string otherwise.
 */
using System;
using SourceCode.Viewflow.Controls.Resources;

namespace SourceCode.Viewflow.Controls
{
    public class AuditTrailConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Any value that is not a Data, null included, falls through to the empty string.
            if (value is Data)
            {
                if (((Data)value).HasAuditValues)
                {

                    return Resource.ViewAuditTrail;
                }
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // ConvertBack passes the value back unchanged.
            return value;
        }
    }
}
