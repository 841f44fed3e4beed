using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Xml.Linq;
using System.Threading;
using System.Text.RegularExpressions;

namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
    /// <summary>
    /// Resolver for the different filters(Filder, FilterLine, FilterGroup)
    /// Resolves Filter/FilterLine/FilterGroup IResolvables and returns a IResolvable
    /// All resolves implement these methods IResolvable ResolveFilterGroup, IResolvable ResolveFilter and IResolvable ResolveFilter
    /// Determines what the outcome of each FilterGroup/Filter/FilterLine will be so the rule can be processed on PostBack to determine
    /// IF the filters have resolved to true or false
    /// </summary>
    public class Resolver
    {
        public bool IsSharePointContext { get; set; }
        private Dictionary<string, object> _sourceValues;
        public const string FiledTypeAsStringDate = "DateTime";

        #region Constructor(s)
        /// <summary>
        /// create a new instance of the resolver class
        /// with no parameter
        /// </summary>
        public Resolver()
        {
            _sourceValues = new Dictionary<string, object>();

        }

        /// <summary>
        /// create a new instence of the resolver class
        /// with the key/value pair sourceValues
        /// </summary>
        /// <param name="sourceValues"></param>
        public Resolver(Dictionary<string, object> sourceValues)
        {
            _sourceValues = sourceValues;
        }
        #endregion

        #region General Methods
        private bool IsDateTimeComparison(IConditionElement element)
        {
            // Only a SharePointField whose serialized FieldTypeAsString element reads exactly
            // "DateTime" counts as a date comparison; constants never do.
            if (element.Source is SharePointField && element.Source.ToXElement().Element("FieldTypeAsString").Value.Equals(FiledTypeAsStringDate))
            {
                return true;
            }
            return false;
        }

        private bool IsNumeric(IConditionElement element)
        {
            if (element.Source is SharePointField)
            {
                // Type.GetType needs a full type name such as "System.Double"; a name it cannot
                // resolve gives null, and the Equals call then throws.
                var tp = Type.GetType((element.Source as SharePointField).FieldSmartObjectPropertyType);
                if (tp.Equals(typeof(double)) || tp.Equals(typeof(decimal)))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsBoolean(IConditionElement element)
        {
            if (element.Source is SharePointField)
            {
                var tp = Type.GetType((element.Source as SharePointField).FieldSmartObjectPropertyType);
                if (tp.Equals(typeof(bool)))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Sharepoint Source Data Methods

        private DateTime DateTimeParse(object dateTime)
        {
            // Parses with the caller's thread culture, unlike CompareDateTime, which uses the
            // invariant format.
            var culture = Thread.CurrentThread.CurrentCulture;
            var dt = new DateTime();
            // A parsed value is treated as local time and returned in UTC; on failure the default
            // DateTime is returned unchanged.
            if (DateTime.TryParse(dateTime.ToString(), culture, DateTimeStyles.AssumeLocal, out dt))
                return dt.ToUniversalTime();
            return dt;
        }

        private bool LeftIsRight(FilterLine filterLine)
        {
            if (filterLine.Left != null && filterLine.Right != null && filterLine.Left.Source != null && filterLine.Right.Source != null &&
               filterLine.Left.Source is SharePointField && filterLine.Right.Source is SharePointField)
            {
                SharePointField fieldLeft = (filterLine.Left.Source as SharePointField);
                SharePointField fieldRight = (filterLine.Right.Source as SharePointField);

                // Two fields count as the same field when their internal names match in any letter
                // case, whatever their before/after flags.
                if(fieldLeft.FieldInternalName.Equals(fieldRight.FieldInternalName,StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        private BeforeAfterProperty GetSharePointSourceValue(IConditionElement element)
        {
            if (element.Source != null && element.Source is SharePointField)
            {
                SharePointField field = element.Source as SharePointField;

                if (field != null)
                {
                    string key = field.FieldInternalName;

                    // For Lookup fields the "<InternalName>_Value" entry wins over the plain
                    // internal-name entry.
                    var value =  this.GetValueDefinition(field);
                    if (value != null)
                        return value;
                        
                    if (_sourceValues.ContainsKey(key))
                    {
                        // An entry stored under the key that is not a BeforeAfterProperty comes
                        // back as null here.
                        return _sourceValues[key] as BeforeAfterProperty;
                    }
                }
            }
            else //wrapped string or int (aka constant value)
            {
                // A constant puts its Value in the after slot, so a constant right side should be
                // read with BeforeProperty false.
                return new BeforeAfterProperty(element.Key, string.Empty, element.Value);
            }

            // A field with no source entry resolves to empty before and after values, which the
            // comparers then replace with their type defaults.
            return new BeforeAfterProperty(string.Empty, string.Empty, string.Empty);
        }

        private BeforeAfterProperty GetValueDefinition(SharePointField spField)
        {
            // Example: internal name "Category" gives the key "Category_Value".
            string key = string.Format("{0}_{1}", spField.FieldInternalName, "Value");

            if (spField.FieldTypeAsString.Equals("Lookup") && _sourceValues.ContainsKey(key))
            {
                return _sourceValues[key] as BeforeAfterProperty;
            }

            return null;
        }



        #endregion

        #region DateTime Methods

        /// <summary>
        /// Resolves one line by its left field's property type; a left side that is not a field, or
        /// an unknown type, leaves the line unresolved.
        /// </summary>
        private IResolvable ResolverSharePointFilter(FilterLine filterLine)
        {
            if (filterLine.Left != null && filterLine.Left.Source is SharePointField)
            {
                SharePointField sharePointDataLeft = filterLine.Left.Source as SharePointField;
                string sourcePropType = sharePointDataLeft.FieldSmartObjectPropertyType;
                bool sourceBeforeProp = sharePointDataLeft.BeforeProperty;

                bool destinationBeforeProp = false;
                if (filterLine.Right != null && filterLine.Right.Source is SharePointField)
                {
                    destinationBeforeProp = (filterLine.Right.Source as SharePointField).BeforeProperty;
                }
                // The left field's property type decides the comparison for both sides, even when
                // the right is a field of another type.
                Type tp = Type.GetType(sourcePropType);
                BeforeAfterProperty destinationBeforAfter = null;
                BeforeAfterProperty sourceBeforAfter = this.GetSharePointSourceValue(filterLine.Left);

                #region Get Values
                object sourceResultTypeDestination = null;
                object destinationResultTypeDestination = null;

                sourceResultTypeDestination = (sourceBeforeProp) ? sourceBeforAfter.BeforeValue : sourceBeforAfter.AfterValue;

                // Changed compares a field with itself: the side selected by BeforeProperty
                // against the other side, and the right element is ignored.
                if (filterLine.Operator == Operator.Changed)
                {
                    destinationResultTypeDestination = (sourceBeforeProp) ? sourceBeforAfter.AfterValue : sourceBeforAfter.BeforeValue;
                }
                else
                {
                    destinationBeforAfter = this.GetSharePointSourceValue(filterLine.Right);
                    destinationResultTypeDestination = (destinationBeforeProp) ? destinationBeforAfter.BeforeValue : destinationBeforAfter.AfterValue;
                }
                #endregion

                switch (tp.ToString())
                {
                    case "System.Double":
                        filterLine = CompareDouble(sourceResultTypeDestination, destinationResultTypeDestination, filterLine);
                        break;
                    case "System.Boolean":
                        filterLine = CompareBool(sourceResultTypeDestination, destinationResultTypeDestination, filterLine);
                        // Bool and DateTime lines are marked resolved even when parsing fails,
                        // keeping their earlier ResolvedValue; double and decimal lines stay
                        // unresolved then.
                        filterLine.Resolved = true;
                        break;
                    case "System.Decimal":
                        filterLine = CompareDecimal(sourceResultTypeDestination, destinationResultTypeDestination, filterLine);
                        break;
                    case "System.DateTime":
                        filterLine = CompareDateTime(sourceResultTypeDestination, destinationResultTypeDestination, filterLine);
                        filterLine.Resolved = true;
                        break;
                    case "System.String":
                        // Null or the interned empty string become "", so the string compare below
                        // never receives null.
                        if(ShouldGetDefault(sourceResultTypeDestination))
                        {
                           sourceResultTypeDestination =  string.Empty;
                        }
                        if (ShouldGetDefault(destinationResultTypeDestination))
                        {
                            destinationResultTypeDestination = string.Empty;
                        }
                        filterLine.ResolvedValue = Compare<string>(sourceResultTypeDestination.ToString(), destinationResultTypeDestination.ToString(), filterLine.Operator);
                        filterLine.Resolved = true;
                        break;
                    default:
                        break;
                }
            }

            return filterLine;
        }

        /// <summary>
        /// determines if the left value is equal to the right value, specific to the operator
        /// This method is a wrapper for generic types passed in rightValue and leftValue of the
        /// .NET IComparable ie.: DateTime, int, string, long etc.
        /// </summary>
        /// <typeparam name="T">base .NET type intens.: DateTime, int, double,string,long etc.</typeparam>
        /// <param name="leftValue">actual left value depeneding on genric type</param>
        /// <param name="rightValue">actual right value depeneding on genric type</param>
        /// <param name="op">an Operator option</param>
        /// <returns>true if compare evaluates to true</returns>
        private bool Compare<T>(T leftValue, T rightValue, Operator op)
        {
            if (leftValue == null)
                throw new ArgumentNullException("leftValue");
            if (rightValue == null)
                throw new ArgumentNullException("rightValue");

            // Throws InvalidCastException if T does not implement IComparable.
            IComparable _leftValue = (IComparable)leftValue;
            IComparable _rightValue = (IComparable)rightValue;

            // Strings take the text-only path, so Contains, StartsWith and the like work only for
            // strings.
            if (leftValue is string)
            {
                return ComparisonForStrings(_leftValue.ToString(), _rightValue.ToString(), op);
            }
            else
            {
                return Comparison(_leftValue, _rightValue, op);
            }
        }

        /// <summary>
        /// Determines if the left value is equal to the right value specifid by the operator
        /// It is strong typed to IComparable and is used for comparing DateTimes, ints, decimal
        /// doubles, long etc.
        /// </summary>
        /// <param name="compLeft">left comparison value</param>
        /// <param name="compRight">right comparison value</param>
        /// <param name="op">an Operator option</param>
        /// <returns>true if coparison evaluates to true</returns>
        private bool Comparison(IComparable compLeft, IComparable compRight, Operator op)
        {
            switch (op)
            {
                case Operator.GreaterThan:
                    return compLeft.CompareTo(compRight) > 0;
                case Operator.LessThan:
                    return compLeft.CompareTo(compRight) < 0;
                case Operator.NotEqualTo:
                    return compLeft.CompareTo(compRight) != 0;
                case Operator.Changed:
                    // For non-strings Changed means the same as NotEqualTo.
                    return compLeft.CompareTo(compRight) != 0;
                case Operator.Equals:
                    return compLeft.CompareTo(compRight) == 0;
                case Operator.LessThanOrEqualTo:
                    return compLeft.CompareTo(compRight) <= 0;
                case Operator.GreaterThanOrEqualTo:
                    return compLeft.CompareTo(compRight) >= 0;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Determines if a string contains with the right valuespecifid by the operator
        /// </summary>
        /// <param name="compLeft">left comparison value</param>
        /// <param name="compRight">right comparison value</param>
        /// <param name="op">an Operator option</param>
        /// <returns>true if coparison evaluates to true</returns>
        private bool ComparisonForStrings(string compLeft, string compRight, Operator op)
        {
            switch (op)
            {
                case Operator.Changed:
                    // Every string operator ignores case by ordinal rules; "ABC" Equals "abc" is
                    // true.
                    return !compLeft.Equals(compRight, StringComparison.OrdinalIgnoreCase);
                case Operator.Equals:
                    return compLeft.Equals(compRight, StringComparison.OrdinalIgnoreCase);
                case Operator.Contains:
                    // An empty right value is contained in any text, so Contains with "" is always
                    // true.
                    return (CultureInfo.InvariantCulture.CompareInfo.IndexOf(compLeft, compRight, CompareOptions.OrdinalIgnoreCase) != -1);
                case Operator.StartsWith:
                    return compLeft.StartsWith(compRight.ToString(), StringComparison.OrdinalIgnoreCase);
                case Operator.EndsWith:
                    return compLeft.EndsWith(compRight.ToString(), StringComparison.OrdinalIgnoreCase);
                case Operator.NotEqualTo:
                    return !compLeft.Equals(compRight, StringComparison.OrdinalIgnoreCase);
                case Operator.IsEmpty:
                    // The emptiness checks look at the left value alone; whitespace-only text
                    // counts as empty.
                    return string.IsNullOrWhiteSpace(compLeft.ToString());
                case Operator.IsNotEmpty:
                    return !string.IsNullOrWhiteSpace(compLeft.ToString());
                default:
                    return false;
            }
        }

        /// <summary>
        /// Determines if if a source value is emppty or null
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private bool ShouldGetDefault(Object result)
        {
            // The empty-string test is a reference comparison, so only the interned empty string
            // matches, not an empty string built at runtime.
            if ((result != null && result == (object)string.Empty) || result == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Converts an object to double then calls compare
        /// </summary>
        /// <param name="leftResult">source left result</param>
        /// <param name="rightResult">source right result</param>
        /// <param name="filterLine">Filter Line</param>
        /// <returns>filter line</returns>
        private FilterLine CompareDouble(Object leftResult, Object rightResult, FilterLine filterLine)
        {
            if (ShouldGetDefault(leftResult))
            {
                leftResult = (double)0;
            }

            if (ShouldGetDefault(rightResult))
            {
                rightResult = (double)0;
            }

            double dblLeftResult;
            double dblRightResult;
            // NumberStyles.Any with invariant format accepts "1,234.5" and a currency sign; a
            // value that fails to parse leaves the line unresolved.
            if (double.TryParse(leftResult.ToString(), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out dblLeftResult) &&
                double.TryParse(rightResult.ToString(), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out dblRightResult))
            {
                filterLine.ResolvedValue = Compare<double>(dblLeftResult, dblRightResult, filterLine.Operator);
                filterLine.Resolved = true;
            }

            return filterLine;
        }

        /// <summary>
        /// Converts an object to datetime then calls compare
        /// </summary>
        /// <param name="leftResult">source left result</param>
        /// <param name="rightResult">source right result</param>
        /// <param name="filterLine">Filter Line</param>
        /// <returns>filter line</returns>
        private FilterLine CompareDateTime(Object leftResult, Object rightResult, FilterLine filterLine)
        {
            if (ShouldGetDefault(leftResult))
            {
                // A missing date becomes DateTime.MinValue, so it is less than any real date.
                leftResult = (DateTime)DateTime.MinValue;
            }

            if (ShouldGetDefault(rightResult))
            {
                rightResult = (DateTime)DateTime.MinValue;
            }
            DateTime dtLeftResult;
            DateTime dtRightResult;
            // Both sides are parsed as invariant-culture local time, with no UTC conversion.
            if (DateTime.TryParse(leftResult.ToString(), DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeLocal, out dtLeftResult) && DateTime.TryParse(rightResult.ToString(), DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeLocal, out dtRightResult))
            {
                filterLine.ResolvedValue = Compare<DateTime>(dtLeftResult, dtRightResult, filterLine.Operator);
                filterLine.Resolved = true;
            }

            return filterLine;
        }

        /// <summary>
        /// Converts an object to decimal then calls compare
        /// </summary>
        /// <param name="leftResult">source left result</param>
        /// <param name="rightResult">source right result</param>
        /// <param name="filterLine">Filter Line</param>
        /// <returns>filter line</returns>
        private FilterLine CompareDecimal(Object leftResult, Object rightResult, FilterLine filterLine)
        {
            if (ShouldGetDefault(leftResult))
            {
                leftResult = (decimal)0;
            }

            if (ShouldGetDefault(rightResult))
            {
                rightResult = (decimal)0;
            }
            decimal dblLeftResult;
            decimal dblRightResult;
            if (decimal.TryParse(leftResult.ToString(), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out dblLeftResult) && decimal.TryParse(rightResult.ToString(), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out dblRightResult))
            {
                filterLine.ResolvedValue = Compare<decimal>(dblLeftResult, dblRightResult, filterLine.Operator);
                filterLine.Resolved = true;
            }

            return filterLine;
        }

        /// <summary>
        /// Converts an object to bool then calls compare
        /// </summary>
        /// <param name="leftResult">source left result</param>
        /// <param name="rightResult">source right result</param>
        /// <param name="filterLine">Filter Line</param>
        /// <returns>filter line</returns>
        private FilterLine CompareBool(Object leftResult, Object rightResult, FilterLine filterLine)
        {
            if (ShouldGetDefault(leftResult))
            {
                leftResult = false;
            }

            if (ShouldGetDefault(rightResult))
            {
                rightResult = false;
            }

            bool bLeftResult;
            bool bRightResult;
            if (this.TryParseBoolean(leftResult.ToString(), out bLeftResult) && this.TryParseBoolean(rightResult.ToString(), out bRightResult))
            {
                filterLine.ResolvedValue = Compare<bool>(bLeftResult, bRightResult, filterLine.Operator);
                filterLine.Resolved = true;
            }

            return filterLine;
        }

        /// <summary>
        /// Try to parse the specifed value as a bool value
        /// </summary>
        /// <param name="value">the value to try to parse to a bool</param>
        /// <param name="result">the out result of bool</param>
        /// <returns>true if can parse to the bool else false</returns>
        private bool TryParseBoolean(string value, out bool result)
        {
            int iResult = -1;

            // Only the integers 0 and 1 are mapped; "2" falls through and fails every later check.
            if (int.TryParse(value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out iResult))
            {
                if (iResult == 0 || iResult == 1)
                {
                    result = Convert.ToBoolean(iResult);
                    return true;
                }
            }

            // Accepts "yes"/"no" in any case, then "true"/"false" through Boolean.TryParse.
            if (value.Equals("yes", StringComparison.OrdinalIgnoreCase))
            {
                result = true;
                return true;
            }

            if (value.Equals("no", StringComparison.OrdinalIgnoreCase))
            {
                result = false;
                return true;
            }

            if (Boolean.TryParse(value, out result))
            {
                return true;
            }

            return false;
        }

        #endregion
       
        #region Resolve Filter / Filter Group
        /// <summary>
        /// resolves the source value with the destination value depending on the operator
        /// sets the ResolvedValue and Resolved property of FilterLine
        /// Determines what the left and right of the IConditionElement is
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public IResolvable ResolveFilter(FilterLine filterLine)
        {
            // A line already resolved keeps its value; the input object itself is mutated and
            // returned.
            if (!filterLine.Resolved)
            {
                this.ResolverSharePointFilter(filterLine);
            }

            return filterLine;
        }

        /// <summary>
        /// resolves the filter group
        /// </summary>
        /// <param name="filterGroup"></param>
        /// <returns></returns>
        public IResolvable ResolveFilterGroup(FilterGroup filterGroup)
        {
            if (filterGroup.Items.Count == 0)
            {
                return filterGroup;
            }
            // Reverse changes the group's own item list in place, so each call flips its order
            // again.
            filterGroup.Items.Reverse();
            var resolvable = Resolve(filterGroup.Items.ToList());
            filterGroup.Resolved = resolvable.Resolved;
            filterGroup.ResolvedValue = resolvable.ResolvedValue;

            return filterGroup;
        }

        /// <summary>
        ///  gets all the IResolvables return by the list resolvables(ie.: FIlterGroup,FilerLine) 
        /// </summary>
        /// <param name="resolvables"></param>
        /// <returns></returns>
        public IResolvable Resolve(List<IResolvable> resolvables)
        {
            var enumerator = resolvables.GetEnumerator();
            // The loop runs until every item is resolved; the enumerator is never reset, so it
            // walks each item at most once.
            while (resolvables.Any(x => x.Resolved == false))
            {
                // A FilterGroup with items is resolved recursively and takes that result's
                // LogicalOperator.
                enumerator.MoveNext();
                var resolvable = enumerator.Current;
                if ((resolvable is FilterGroup) && ((resolvable as FilterGroup).Items.Count > 0))
                {
                    IResolvable resl = this.Resolve((resolvable as FilterGroup).Items);
                    resolvable.ResolvedValue = resl.ResolvedValue;
                    resolvable.Resolved = resl.Resolved;
                    resolvable.LogicalOperator = resl.LogicalOperator;
                }
                else
                {
                    enumerator.MoveNext();
                    // The first item that is not a non-empty group stops the walk and hands the
                    // whole list to the And/Or combining.
                    return this.LogicalOperatorResolve(this, resolvables, LogicalOperator.And);
                }
            }

            if (resolvables.Count == 1)
            {
                // A single item is returned as is, even if it is still unresolved.
                return resolvables.First();
            }

            return this.LogicalOperatorResolve(this, resolvables, LogicalOperator.And);
        }

        /// <summary>
        /// Resolves the logical operator of the list resolvables
        /// ResolvedValue is either true or false
        /// </summary>
        /// <param name="resolver"></param>
        /// <param name="resolvables"></param>
        /// <param name="firstIteration"></param>
        /// <returns></returns>
        public IResolvable LogicalOperatorResolve(Resolver resolver, List<IResolvable> resolvables, LogicalOperator firstIteration)
        {
            // Reverse mutates the caller's list and cancels the Reverse done in
            // ResolveFilterGroup.
            resolvables.Reverse();
            for (var i = 0; i < resolvables.Count; i++)
            {
                // Stops once no item carries the operator of this pass or one item remains.
                if (!resolvables.Any(x => x.LogicalOperator == firstIteration) || resolvables.Count == 1)
                {
                    break;
                }
                var resolvabale = resolvables[i];
                if (resolvabale.LogicalOperator == firstIteration)
                {
                    // An item's LogicalOperator joins it to the next item; it must not be the last
                    // item, or the index goes out of range.
                    var resolvableNextInlist = resolvables[i + 1];
                    IResolvable resolve = LogicalOperatorResolve(this, resolvabale, resolvableNextInlist);

                    resolvables.Remove(resolvabale);
                    resolvables.Remove(resolvableNextInlist);
                    // The combined result goes to the end of the list and takes the second item's
                    // operator, so chains like A And B And C fold from left to right.
                    resolvables.Add(resolve);

                    // Stepping back keeps i on the same slot, which now holds the next unprocessed
                    // item.
                    i--;
                }
                else
                {
                    // Items of the other operator rotate to the end, so the And pass finishes
                    // before the Or pass.
                    resolvables.Remove(resolvabale);
                    resolvables.Add(resolvabale);
                    i--;
                }
            }

            if (resolvables.Count == 1)
            {
                if (resolvables.First().Resolved)
                {
                    return resolvables.First();
                }
                else
                {
                    return resolvables.First().Resolve(this);
                }
            }

            // Repeats with Or once no And remains; with None operators left and more than one
            // item, this keeps recursing.
            return this.LogicalOperatorResolve(this, resolvables, LogicalOperator.Or);
        }

        /// <summary>
        /// Resolved the IResolvables by calling LogicalOperatorSwich
        /// Passes in the ResolvedValue of the IResolvale
        /// </summary>
        /// <param name="resolver"></param>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <returns></returns>
        public IResolvable LogicalOperatorResolve(Resolver resolver, IResolvable first, IResolvable second)
        {
            if (!first.Resolved)
            {
                first = first.Resolve(resolver);
            }

            if (!second.Resolved)
            {
                second = second.Resolve(resolver);
            }

            // The name records the join, for example "[A]_And_[B]".
            IResolvable tmp = new Resolvable("[" + first.Name + "]" + "_" + first.LogicalOperator + "_" + "[" + second.Name + "]");
            // The first item's operator joins the pair; a None operator throws from the switch
            // below.
            tmp.ResolvedValue = this.GetLogicalOperatorSwitchResult(first.ResolvedValue, second.ResolvedValue, first.LogicalOperator);
            tmp.Resolved = true;
            tmp.LogicalOperator = second.LogicalOperator;

            return tmp;
        }

        /// <summary>
        /// Determines if the logical operator of the left resolvable with the right value 
        /// Uses a switch statment
        /// </summary>
        /// <param name="leftValue"></param>
        /// <param name="rightValue"></param>
        /// <param name="lop"></param>
        /// <returns></returns>
        public bool GetLogicalOperatorSwitchResult(bool leftValue, bool rightValue, LogicalOperator lop)
        {
            switch (lop)
            {
                case LogicalOperator.And:
                    return leftValue && rightValue;
                case LogicalOperator.Or:
                    // Non-short-circuit OR; both values are already computed, so the result is the
                    // same.
                    return leftValue | rightValue;
                case LogicalOperator.None:
                    throw new Exception();
                default:
                    return false;
            }
        }
        #endregion
    }
}
