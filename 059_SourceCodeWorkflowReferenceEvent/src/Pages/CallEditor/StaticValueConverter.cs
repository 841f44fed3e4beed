/*
 * Turns a boolean into the resource text for a static or an instance member, true giving the
 * static text; any non-boolean value yields null, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SourceCode.Workflow.ReferenceEvent.Properties;

namespace SourceCode.Workflow.ReferenceEvent.Pages.CallEditor
{
  public class StaticValueConverter : IValueConverter
  {
    /// <summary>
    /// Shared instance so bindings need not create their own.
    /// </summary>
    public static readonly StaticValueConverter Instance = new StaticValueConverter();

    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is bool)
      {
        return (bool)value ? Properties.Resources.Static : Properties.Resources.InstanceNC;
      }
      return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    #endregion
  }
}
