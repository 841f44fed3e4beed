using System;
using System.Windows.Data;
using System.Globalization;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    /// <summary>
    /// This converter is used to take a boolean and invert it.
    /// </summary>
    public class NotConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Inverts the boolen value passed.
        /// </summary>
        /// <param name="value">A <see cref="System.Boolean"/> value.</param>
        /// <param name="targetType">A <see cref="System.Type"/> reference.</param>
        /// <param name="parameter">Any <see cref="System.Object"/> reference.</param>
        /// <param name="culture">A <see cref="System.Globalization.CultureInfo"/> reference.</param>
        /// <returns>An inverted boolean value. Essentially an input of true, will return false, and vice versa.</returns>
        public object Convert(
            object value, 
            Type targetType, 
            object parameter, 
            CultureInfo culture)
        {
            // The cast requires a bool. A null value or a value of another type throws, so the
            // bound source must always supply a bool.
            return (!(bool)value);
        }

        /// <summary>
        /// Inverts the boolen value passed.
        /// </summary>
        /// <param name="value">A <see cref="System.Boolean"/> value.</param>
        /// <param name="targetType">A <see cref="System.Type"/> reference.</param>
        /// <param name="parameter">Any <see cref="System.Object"/> reference.</param>
        /// <param name="culture">A <see cref="System.Globalization.CultureInfo"/> reference.</param>
        /// <returns>An inverted boolean value. Essentially an input of true, will return false, and vice versa.</returns>
        public object ConvertBack(
            object value, 
            Type targetType, 
            object parameter,
            CultureInfo culture)
        {
            // This is the same inversion as Convert, so a two-way binding round-trips: a source of
            // true shows as false and writes back as true.
            return (!(bool)value);
        }
    }
}
