/*
 * Maps each FilterOperation value to its display text from the resource class and maps that text
 * back to the enum. It does this twice: once as static helpers callable from code, and once as a
 * WPF IValueConverter for bindings. The two copies hold the same nine-way mapping, so a new
 * operation or resource must be added to all four methods or code and bindings will disagree.
 * Unknown enum values become an empty string. Unknown text falls back to Equals. A round trip only
 * holds while all nine resource strings differ from one another.
 */
namespace SourceCode.Workflow.Wizards.SmartObjects.Filter
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using SourceCode.Workflow.Design.Filters;

    /// <summary>
    /// A simple value converter use to switch the operation enum value to the localized string and back
    /// </summary>
    public class OperationConverter : IValueConverter
    {
        /// <summary>
        /// Convert the filter enum value into the corresponding english string
        /// </summary>
        /// <param name="operation">filter operation"</param>
        /// <returns>the localized filter operation string</returns>
        internal static string ConvertOperationToString(FilterOperation operation)
        {
            // Stays empty for any value outside the nine cases, so the caller gets "" instead of
            // an exception.
            string retStr = string.Empty;

            switch (operation)
            {
                case FilterOperation.Equals:
                    retStr = Resources.Resource.FilterEquals;
                    break;
                case FilterOperation.NotEquals:
                    retStr = Resources.Resource.FilterNotEquals;
                    break;
                case FilterOperation.GreaterThan:
                    retStr = Resources.Resource.FilterGreaterThan;
                    break;
                case FilterOperation.LessThan:
                    retStr = Resources.Resource.FilterLessThan;
                    break;
                case FilterOperation.Contains:
                    retStr = Resources.Resource.FilterContains;
                    break;
                case FilterOperation.StartsWith:
                    retStr = Resources.Resource.FilterStartsWith;
                    break;
                case FilterOperation.EndsWith:
                    retStr = Resources.Resource.FilterEndsWith;
                    break;
                case FilterOperation.IsNull: 
                    retStr = Resources.Resource.FilterIsNull;
                    break;
                case FilterOperation.NotIsNull:
                    retStr = Resources.Resource.FilterIsNotNull;
                    break;
            }

            // An empty result means the operation had no mapped text, not that the resource itself
            // is blank.
            return retStr;
        }

        /// <summary>
        /// Convert the english string into the filter enum value
        /// </summary>
        /// <param name="operation">The operation</param>
        /// <returns>the filter operation enum value</returns>
        internal static FilterOperation ConvertStringToOperation(string operation)
        {
           // Fallback when no resource text matches, so text such as "xyz" or "" parses as Equals.
           // The operation must not be null because Equals is called on it.
           FilterOperation retFilterOp = FilterOperation.Equals;

            // string.Equals here is ordinal and case-sensitive, so the text must match the
            // resource exactly. Branches are tested in this order, and the first match wins.
            if (operation.Equals(Resources.Resource.FilterEquals))
            {
                retFilterOp = FilterOperation.Equals;
            }
            else if (operation.Equals(Resources.Resource.FilterNotEquals))
            {
                retFilterOp = FilterOperation.NotEquals;
            }
            else if (operation.Equals(Resources.Resource.FilterContains))
            {
                retFilterOp = FilterOperation.Contains;
            }
            else if (operation.Equals(Resources.Resource.FilterEndsWith))
            {
                retFilterOp = FilterOperation.EndsWith;
            }
            else if (operation.Equals(Resources.Resource.FilterGreaterThan))
            {
                retFilterOp = FilterOperation.GreaterThan;
            }
            else if (operation.Equals(Resources.Resource.FilterLessThan))
            {
                retFilterOp = FilterOperation.LessThan;
            }
            else if (operation.Equals(Resources.Resource.FilterStartsWith))
            {
                retFilterOp = FilterOperation.StartsWith;
            }
            else if (operation.Equals(Resources.Resource.FilterIsNull))
            {
                retFilterOp = FilterOperation.IsNull;
            }
            else if (operation.Equals(Resources.Resource.FilterIsNotNull))
            {
                retFilterOp = FilterOperation.NotIsNull;
            }

            // Callers cannot tell a real Equals match from the fallback.
            return retFilterOp;
        }

        #region IValueConverter Members

        /// <summary>
        /// Runs when a binding moves the value from the source to the target. The value is unboxed
        /// straight to FilterOperation, so null or another boxed type throws. The target type,
        /// parameter and culture are not used, so the text follows the resource class's own culture
        /// lookup.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string retStr = string.Empty;

            // Same mapping as ConvertOperationToString; keep the two in step.
            switch ((FilterOperation)value)
            {
                case FilterOperation.Equals:
                    retStr = Resources.Resource.FilterEquals;
                    break;
                case FilterOperation.NotEquals:
                    retStr = Resources.Resource.FilterNotEquals;
                    break;
                case FilterOperation.GreaterThan:
                    retStr = Resources.Resource.FilterGreaterThan;
                    break;
                case FilterOperation.LessThan:
                    retStr = Resources.Resource.FilterLessThan;
                    break;
                case FilterOperation.Contains:
                    retStr = Resources.Resource.FilterContains;
                    break;
                case FilterOperation.StartsWith:
                    retStr = Resources.Resource.FilterStartsWith;
                    break;
                case FilterOperation.EndsWith:
                    retStr = Resources.Resource.FilterEndsWith;
                    break;
                case FilterOperation.IsNull:
                    retStr = Resources.Resource.FilterIsNull;
                    break;
                case FilterOperation.NotIsNull:
                    retStr = Resources.Resource.FilterIsNotNull;
                    break;
            }

            // Values outside the nine cases show as blank text in the bound control.
            return retStr;
        }

        /// <summary>
        /// Runs when bound text goes back to the source. Unmatched text falls back to Equals just
        /// like ConvertStringToOperation, so a typo in an editable field silently becomes Equals.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            FilterOperation filterOperation = FilterOperation.Equals;
            // ToString lets non-string values be compared as text. A null value throws here before
            // any comparison.
            string strOperation = value.ToString();
            // The branch order and ordinal matching are the same as in ConvertStringToOperation;
            // change both together.
            if (strOperation.Equals(Resources.Resource.FilterEquals))
            {
                filterOperation = FilterOperation.Equals;
            }
            else if (strOperation.Equals(Resources.Resource.FilterNotEquals))
            {
                filterOperation = FilterOperation.NotEquals;
            }
            else if (strOperation.Equals(Resources.Resource.FilterContains))
            {
                filterOperation = FilterOperation.Contains;
            }
            else if (strOperation.Equals(Resources.Resource.FilterEndsWith))
            {
                filterOperation = FilterOperation.EndsWith;
            }
            else if (strOperation.Equals(Resources.Resource.FilterGreaterThan))
            {
                filterOperation = FilterOperation.GreaterThan;
            }
            else if (strOperation.Equals(Resources.Resource.FilterLessThan))
            {
                filterOperation = FilterOperation.LessThan;
            }
            else if (strOperation.Equals(Resources.Resource.FilterStartsWith))
            {
                filterOperation = FilterOperation.StartsWith;
            }
            else if (strOperation.Equals(Resources.Resource.FilterIsNull))
            {
                filterOperation = FilterOperation.IsNull;
            }
            else if (strOperation.Equals(Resources.Resource.FilterIsNotNull))
            {
                filterOperation = FilterOperation.NotIsNull;
            }

            // Returned boxed as object; the binding engine then assigns it to the source property.
            return filterOperation;
        }

        #endregion
    }
}
