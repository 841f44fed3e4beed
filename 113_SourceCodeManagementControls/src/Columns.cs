/*
 * Two one-way WPF converters turn a mapping status into the visibility of a busy spinner. A busy
 * status (Loading or Checking for service instances, Checking for SharePoint items) yields Visible
 * and any other status yields Collapsed. A converter parameter of true inverts the result, so the
 * same converter can also show content when not busy.
 */
#region using
using System;
using SourceCode.Management.CustomControls;
using SourceCode.ComponentModel;
#endregion using

namespace SourceCode.Management.Controls
{
    #region Columns

    public class ServiceInstanceMappingStatusToSpinnerVisibility : System.Windows.Data.IValueConverter
    {
        #region IValueConverter interface

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be this enum, and the parameter must be a bool or null; any
            // other type makes a cast throw.
            var status = (ServiceInstanceMappingStatus)value;
            var stringparameter = (bool?)parameter;
            // A null or false parameter keeps the direct mapping. For example, Loading with
            // parameter null gives Visible, Loading with true gives Collapsed, and any other
            // status with true gives Visible.
            var returnValue = status == ServiceInstanceMappingStatus.Loading || status == ServiceInstanceMappingStatus.Checking
                ? stringparameter != true ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed
                : stringparameter != true ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings are supported; converting back always throws.
            throw new NotImplementedException();
        }
        #endregion
    }

    public class SharePointItemMappingStatusToSpinnerVisibility : System.Windows.Data.IValueConverter
    {
        #region IValueConverter interface

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var status = (SharePointItemMappingStatus)value;
            var stringparameter = (bool?)parameter;
            // Only Checking counts as busy here; the parameter inverts the result in the same way
            // as above.
            var returnValue = status == SharePointItemMappingStatus.Checking
                ? stringparameter != true ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed
                : stringparameter != true ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }

    #endregion
}
