/*
 * Turns a project-system reference object into the localized label for its kind, for use in
 * bindings; converting back returns the value unchanged.
 */
using System;
using System.Windows.Data;
using SourceCode.ProjectSystem;

namespace SourceCode.Workflow.Wizards.References.Project
{
    /// <summary>
    /// Converter used to determine a project reference type just by using the contained in-memory instance.
    /// </summary>
    public class ReferenceTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string refType = String.Empty;

            // Tests run in order and the first match wins; any other value, including null, yields
            // an empty string.
            if (value is COMReference)
            {
                refType = Resources.Resources.lblCOM;
            }
            else if (value is AssemblyReference)
            {
                refType = Resources.Resources.lblNET;
            }
            else if (value is ProjectReference)
            {
                refType = Resources.Resources.lblProject;
            }

            return refType;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
