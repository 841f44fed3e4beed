/*
 * Binding converter that shows DateTime.MinValue as an empty string and turns an empty string back
 * into DateTime.MinValue, so a blank date survives the round trip. Anything null or not parseable
 * as a date passes through unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SourceCode.Viewflow.Controls
{
    public class EmptyDateConverter : System.Windows.Data.IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime dt;

            if (value != null && DateTime.TryParse(value.ToString(), out dt))
            {
                if (dt == DateTime.MinValue)
                {
                    return String.Empty;
                }
                else
                {
                    // Formats with the general pattern of the thread's current culture; the
                    // culture argument passed in by the binding is not used.
                    return dt.ToString(null, System.Threading.Thread.CurrentThread.CurrentCulture);
                }
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string && string.IsNullOrEmpty(value.ToString()))
            {
                return DateTime.MinValue;
            }

            return value;
        }

        #endregion
    }
}
