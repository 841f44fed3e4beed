/*
 * Turns a row's IPC into the sub-process link text: "Loading..." while it is loading, the name
 * once a view type is set, "No link found" otherwise, and empty text for null or non-IPC values.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SourceCode.Viewflow.Controls
{
    public class SubprocessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return String.Empty;
            }
            else
            {
                if (value is IPC)
                {
                    IPC ipc = (IPC)value;

                    if (ipc.IsLoading)
                    {
                        return "Loading...";
                    }

                    //Only show process with a valid link
                    if (!String.IsNullOrEmpty(ipc.ViewTypeName))
                    {
                        return ipc.Name;
                    }
                    else
                    {
                        return "No link found";
                    }
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Returns the value unchanged; the link text is never edited back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
