/*
 * Converts a FilterOperator to its localized And or Or label for display, and converts the label
 * back. Any value other than And or Or, including null, shows as an empty string. On the way back,
 * any text other than the Or label becomes And.
 */
using System;
using System.Windows.Data;
using SourceCode.Workflow.Wizards.SmartObjects.Resources;
using SourceCode.Workflow.Design.Filters;
using System.Globalization;

namespace SourceCode.Workflow.Wizards.SmartObjects.Filter
{
    public class LogicConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A nullable cast with as yields null for anything that is not a FilterOperator, so
            // such values fall through to the empty string.
            FilterOperator? val = value as FilterOperator?;
            if (val != null)
            {
                switch (val)
                {
                    case FilterOperator.And:
                        return Resource.FilterAnd;
                    case FilterOperator.Or:
                        return Resource.FilterOr;
                }
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            FilterOperator oper = FilterOperator.And;

            if (value.ToString() == Resource.FilterOr)
                oper = FilterOperator.Or;

            return oper;
        }
    }
}
