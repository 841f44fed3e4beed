/*
 * Evaluates conditional start rules against a dictionary of current field values and reports each
 * outcome on the rule objects themselves, through their Resolved and ResolvedValue properties. A
 * FilterLine is resolved by fetching its left and right values from _sourceValues, or from the
 * right element's own Value. Both values are converted to the type named by the left field's
 * FieldSmartObjectPropertyType, and then the operator is applied. Lists of lines and groups go
 * through Resolve, which recurses into nested groups and then passes the list to
 * LogicalOperatorResolve. That method joins every And pair first and then every Or pair, so And
 * binds tighter than Or; each join is computed by GetLogicalOperatorSwitchResult.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
  public class Resolver
  {
    #region ValueDecleration
    public const string FiledTypeAsStringDate = "DateTime";
    /// <summary>
    /// Source values are keyed by field internal name, or by "&lt;name&gt;_Value" for lookups.
    /// Entries are read with an as cast to BeforeAfterProperty, so an entry of any other type reads
    /// as null.
    /// </summary>
    private Dictionary<string, object> _sourceValues;
    public bool IsSharePointContext { get; set; }
    #endregion

    #region Constructors
    public Resolver()
    {
      _sourceValues = new Dictionary<string, object>();
    }
    /// <summary>
    /// Keeps the caller's dictionary instance rather than copying it, so entries added to it later
    /// are visible to this resolver.
    /// </summary>
    public Resolver(Dictionary<string, object> sourceValues)
    {
      _sourceValues = sourceValues;
    }
    #endregion

    #region helper methods

    /// <summary>
    /// Determine which conversion to use on the source
    /// Based on the FieldTypeAsString
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    private bool IsDateTimeComparison(IConditionElement element)
    {
      if (element.Source is SharePointField && element.Source.ToXElement().Element("FieldTypeAsString").Value.Equals(FiledTypeAsStringDate))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Determine which conversion to use on the source
    /// Based on the FieldTypeAsString
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    private bool IsNumeric(IConditionElement element)
    {
      if (element.Source is SharePointField)
      {
        var type = Type.GetType((element.Source as SharePointField).FieldSmartObjectPropertyType);
        if (type.Equals(typeof(double)) || type.Equals(typeof(decimal)))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Determine if the type is of type bool
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    private bool IsBoolean(IConditionElement element)
    {
      if (element.Source is SharePointField)
      {
        if (Type.GetType((element.Source as SharePointField).FieldSmartObjectPropertyType).Equals(typeof(bool)))
        {
          return true;
        }        
      }

      return false;
    }


    /// <summary>
    /// Parse the string into a date
    /// </summary>
    /// <param name="dateTime"></param>
    /// <returns></returns>
    private DateTime DateTimeParse(object dateTime)
    {
      var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
      DateTime date;
      if (DateTime.TryParse(dateTime.ToString(), culture, DateTimeStyles.AssumeLocal,  out date))
      {
        return date.ToUniversalTime();
      }

      return date;
    }
    
    private bool LeftIsRight(FilterLine filterLine)
    {
      if (filterLine.Left != null && filterLine.Right != null)
      {
        if (filterLine.Left.Source != null && filterLine.Right.Source != null)
        {
          if (filterLine.Left.Source is SharePointField && filterLine.Right.Source is SharePointField)
          {
            var leftField = filterLine.Left.Source as SharePointField;
            var rightField = filterLine.Right.Source as SharePointField;
           
            if (leftField.FieldInternalName.Equals(rightField.FieldInternalName, StringComparison.OrdinalIgnoreCase))
            {
              return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Get the source value from the dictionary
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    private BeforeAfterProperty GetSharePointSourceValue(IConditionElement element)
    {
      // For a SharePointField source, the lookup-specific key is tried first, then the plain
      // internal name. A field with neither entry yields a BeforeAfterProperty of three empty
      // strings. Any other source, including a null one, is taken literally from the element's own
      // Key and Value.
      if (element.Source != null && element.Source is SharePointField)
      {
        var spField = element.Source as SharePointField;
        if (spField != null)
        {
          var name = spField.FieldInternalName;

          var valueDefinition = GetValueDefinition(spField);
          if (valueDefinition != null)
            return valueDefinition;

          if (_sourceValues.ContainsKey(name))
            return _sourceValues[name] as BeforeAfterProperty;
        }
      }
      else
      {
        return new BeforeAfterProperty(element.Key, string.Empty, element.Value);
      }
      return new BeforeAfterProperty(string.Empty, string.Empty, string.Empty);
    }

    /// <summary>
    /// Check the dictionary of source values for the value entry
    /// </summary>
    /// <param name="spField"></param>
    /// <returns></returns>
    private BeforeAfterProperty GetValueDefinition(SharePointField spField)
    {
      // For a Lookup field with internal name Status, the key is "Status_Value". For any other
      // field type, or when that key is absent, this returns null so the caller falls back to the
      // plain name.
      var valueKey = string.Format("{0}_{1}", spField.FieldInternalName, "Value");
      if (spField.FieldTypeAsString.Equals("Lookup") && _sourceValues.ContainsKey(valueKey))
      {
        return _sourceValues[valueKey] as BeforeAfterProperty;
      }
      return null;
    }

    /// <summary>
    /// Compare the condition left and right to determine the result of the filter line
    /// </summary>
    /// <param name="filterLine"></param>
    /// <returns></returns>
    private IResolvable ResolverSharePointFilter(FilterLine filterLine)
    {
      // Resolves one line in place and returns it. A line whose left side is missing, or is not a
      // SharePointField, comes back unchanged and unresolved.
      if (filterLine.Left != null)
      {
        if (filterLine.Left.Source is SharePointField)
        {
          var leftField = filterLine.Left.Source as SharePointField;
          var type = leftField.FieldSmartObjectPropertyType;
          // BeforeProperty on each side decides whether that side's before value or after value is
          // compared; a right side that is not a SharePointField always uses the after half.
          var leftTakeBeforeValue = leftField.BeforeProperty;
          bool rightTakeBeforeValue = false;
          // Right may be null here; Changed does not need it.
          if (filterLine.Right != null && filterLine.Right.Source is SharePointField)
          {
            rightTakeBeforeValue = (filterLine.Right.Source as SharePointField).BeforeProperty;
          }
          // The left field's type name alone chooses the comparison for both sides. For example,
          // "System.Double" parses both values as doubles. A type name outside the five cases
          // below leaves the line unresolved.
          var systemType = Type.GetType(type);
          BeforeAfterProperty rightResult = null;
          BeforeAfterProperty leftResult = GetSharePointSourceValue(filterLine.Left);

          object compLeft = null;
          object compRight = null;
          
          compLeft = leftTakeBeforeValue ? leftResult.BeforeValue : leftResult.AfterValue;
          // Changed never reads Right; it compares the left field's two halves with each other.
          // For example, with BeforeProperty false, an after value "B" against a before value "A"
          // gives true.
          if (filterLine.Operator == Operator.Changed)
          {
            compRight = leftTakeBeforeValue ? leftResult.AfterValue : leftResult.BeforeValue;
          }
          else
          {
            // Every other operator takes its right value from the Right element.
            rightResult = GetSharePointSourceValue(filterLine.Right);
            compRight = rightTakeBeforeValue ? rightResult.BeforeValue : rightResult.AfterValue;
          }

          switch (systemType.ToString())
          {
            case "System.Double":
              filterLine = CompareDouble(compLeft, compRight, filterLine);
              break;
            case "System.Decimal":
              filterLine = CompareDecimal(compLeft, compRight, filterLine);
              break;
            // Boolean and DateTime lines are marked resolved here even if parsing failed inside
            // the helper, in which case ResolvedValue keeps its earlier value. Double and Decimal
            // lines stay unresolved when parsing fails.
            case "System.Boolean":
              filterLine = CompareBool(compLeft, compRight, filterLine);
              filterLine.Resolved = true;
              break;
            case "System.String":
              // A missing string becomes "", so the ToString calls below have a value and an unset
              // field equals an empty comparison value.
              if (ShouldGetDefault(compLeft))
              {
                compLeft = string.Empty;
              }
              if (ShouldGetDefault(compRight))
              {
                compRight = string.Empty;
              }
              // Strings compare without regard to case, so "approved" Equals "Approved" is true.
              filterLine.ResolvedValue = Compare(compLeft.ToString(), compRight.ToString(), filterLine.Operator);
              filterLine.Resolved = true;
              break;
            case "System.DateTime":
              {
                filterLine = CompareDateTime(compLeft, compRight, filterLine);
                filterLine.Resolved = true;
                break;
              }
          }
        }
      }

      return filterLine;
    }

    /// <summary>
    /// Compare 2 THETA type values based on the provided <see cref="Operator"/>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="leftValue">left value</param>
    /// <param name="rightValue">right value</param>
    /// <param name="op"><see cref="op"/></param>
    /// <returns></returns>
    private bool Compare<T>(T leftValue, T rightValue, Operator op)
    {
      // Both values must be non-null. After that check, each is cast to IComparable, so T must
      // implement it or the cast throws InvalidCastException. Strings use the text-based operator
      // set; every other type uses the ordering-based set.
      if (leftValue == null)
        throw new ArgumentNullException(nameof(leftValue));
      if (rightValue == null)
        throw new ArgumentNullException(nameof(rightValue));

      IComparable compLeft = (IComparable)(object)leftValue;
      IComparable compRight = (IComparable)(object)rightValue;
      if (leftValue is string)
      {
        return ComparisonForStrings(compLeft.ToString(), compRight.ToString(), op);
      }
      return Comparison(compLeft, compRight, op);
    }

    /// <summary>
    /// Compare 2 <see cref="IComparable"/> values based on the provided <see cref="Operator"/>
    /// </summary>
    /// <param name="compLeft"></param>
    /// <param name="compRight"></param>
    /// <param name="op"></param>
    /// <returns></returns>
    private bool Comparison(IComparable compLeft, IComparable compRight, Operator op)
    {
      // Maps each operator onto the sign of CompareTo. Changed is the same test as NotEqualTo.
      // Operators with no ordering meaning, such as Contains or StartsWith, return false. For
      // bools, CompareTo orders false before true.
      switch (op)
      {
        case Operator.GreaterThan:
          return compLeft.CompareTo(compRight) > 0;
        case Operator.LessThan:
          return compLeft.CompareTo(compRight) < 0;
        case Operator.NotEqualTo:
          return compLeft.CompareTo(compRight) != 0;
        case Operator.Changed:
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
    /// Compare strings based on the provided <see cref="Operator"/>
    /// </summary>
    /// <param name="compLeft"></param>
    /// <param name="compRight"></param>
    /// <param name="op"></param>
    /// <returns></returns>
    private bool ComparisonForStrings(string compLeft, string compRight, Operator op)
    {
      // Every test ignores case using ordinal rules, so "Invoice Total" Contains "TOTAL" is true.
      // IsEmpty and IsNotEmpty look only at the left value and treat whitespace-only text as
      // empty. Ordering operators such as GreaterThan are false for strings.
      switch (op)
      {
        case Operator.Changed:
          return !compLeft.Equals(compRight, StringComparison.OrdinalIgnoreCase);
        case Operator.NotEqualTo:
          return !compLeft.Equals(compRight, StringComparison.OrdinalIgnoreCase);
        case Operator.Equals:
          return compLeft.Equals(compRight, StringComparison.OrdinalIgnoreCase);
        case Operator.Contains:
          return CultureInfo.InvariantCulture.CompareInfo.IndexOf(compLeft, compRight, CompareOptions.OrdinalIgnoreCase) !=
                 -1;
        case Operator.StartsWith:
          return compLeft.StartsWith(compRight.ToString(), StringComparison.OrdinalIgnoreCase);
        case Operator.EndsWith:
          return compLeft.EndsWith(compRight.ToString(), StringComparison.OrdinalIgnoreCase);
        case Operator.IsEmpty:
          return string.IsNullOrWhiteSpace(compLeft.ToString());
        case Operator.IsNotEmpty:
          return !string.IsNullOrWhiteSpace(compLeft.ToString());
        default:
          return false;
      }
    }
    

    /// <summary>
    /// Determine value is not assigned
    /// SharePoint has a very strange way of handling default/empty values
    /// </summary>
    /// <param name="result"></param>
    /// <returns></returns>
    private bool ShouldGetDefault(object result)
    {
      // True for null, or for a value that is the string.Empty instance. Because result is typed
      // object, == compares it with string.Empty by reference. Callers then substitute a default
      // of their type: "", 0, false or default(DateTime).
      if (result != null && result == string.Empty || (result == null))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Compare 2 doubles based on the provided <see cref="filterLine.Operator"/>
    /// </summary>
    /// <param name="leftResult"></param>
    /// <param name="rightResult"></param>
    /// <param name="filterLine"></param>
    /// <returns></returns>
    private FilterLine CompareDouble(object leftResult, object rightResult, FilterLine filterLine)
    {
      // A missing value counts as 0, so an empty field compared with Equals against "0" is true.
      if (ShouldGetDefault(leftResult))
      {
        leftResult = 0d;
      }
      if (ShouldGetDefault(rightResult))
      {
        rightResult = 0d;
      }
      double leftValue;
      double rightValue;

      // Both sides are parsed with NumberStyles.Any and invariant formatting, so "1,234.50"
      // becomes 1234.5. If either side fails to parse, the line is returned untouched and
      // unresolved.
      if (double.TryParse(leftResult.ToString(), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out leftValue)
          && double.TryParse(rightResult.ToString(), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out rightValue))
      {
        filterLine.ResolvedValue = this.Compare(leftValue, rightValue, filterLine.Operator);
        filterLine.Resolved = true;
      }
      return filterLine;
    }

    /// <summary>
    /// Compare 2 Times based on the provided <see cref="filterLine.Operator"/>
    /// </summary>
    /// <param name="leftResult"></param>
    /// <param name="rightResult"></param>
    /// <param name="filterLine"></param>
    /// <returns></returns>
    private FilterLine CompareDateTime(object leftResult, object rightResult, FilterLine filterLine)
    {
      // A missing date becomes default(DateTime), which sorts before any real date.
      if (ShouldGetDefault(leftResult))
      {
        leftResult = new DateTime();
      }
      if (ShouldGetDefault(rightResult))
      {
        rightResult = new DateTime();
      }
      DateTime leftValue;
      DateTime rightValue;

      // Both values are parsed from their string form with invariant formatting and
      // DateTimeStyles.AssumeLocal. DateTime.CompareTo then compares ticks only and ignores Kind.
      if (DateTime.TryParse(leftResult.ToString(), DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeLocal, out leftValue)
          && DateTime.TryParse(rightResult.ToString(), DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeLocal, out rightValue))
      {
        filterLine.ResolvedValue = Compare(leftValue, rightValue, filterLine.Operator);
        filterLine.Resolved = true;
      }
      return filterLine;
    }

    /// <summary>
    /// Compare 2 decimals based on the provided <see cref="filterLine.Operator"/>
    /// </summary>
    /// <param name="leftResult"></param>
    /// <param name="rightResult"></param>
    /// <param name="filterLine"></param>
    /// <returns></returns>
    private FilterLine CompareDecimal(object leftResult, object rightResult, FilterLine filterLine)
    {
      // Follows the same rules as CompareDouble but parses as decimal, so "0.1" stays exact rather
      // than becoming a binary fraction.
      if (ShouldGetDefault(leftResult))
      {
        leftResult = decimal.Zero;
      }
      if (ShouldGetDefault(rightResult))
      {
        rightResult = decimal.Zero;
      }
      decimal leftValue;
      decimal rightValue;

      if (decimal.TryParse(leftResult.ToString(), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out leftValue) && 
        decimal.TryParse(rightResult.ToString(), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out rightValue))
      {
        filterLine.ResolvedValue = this.Compare(leftValue, rightValue, filterLine.Operator);
        filterLine.Resolved = true;
      }
      return filterLine;
    }

    /// <summary>
    /// Compare baolea's based on the provided <see cref="filterLine.Operator"/>
    /// </summary>
    /// <param name="leftResult"></param>
    /// <param name="rightResult"></param>
    /// <param name="filterLine"></param>
    /// <returns></returns>
    private FilterLine CompareBool(object leftResult, object rightResult, FilterLine filterLine)
    {
      // Missing values count as false before parsing.
      if (ShouldGetDefault(leftResult))
      {
        leftResult = false;
      }
      if (ShouldGetDefault(rightResult))
      {
        rightResult = false;
      }
      bool leftValue;
      bool rightValue;

      // If either side is rejected by TryParseBoolean, the line is not resolved here, but the
      // Boolean case in the caller still marks it resolved.
      if (TryParseBoolean(leftResult.ToString(), out leftValue) &&
        TryParseBoolean(rightResult.ToString(), out rightValue))
      {
        filterLine.ResolvedValue = this.Compare(leftValue, rightValue, filterLine.Operator);
        filterLine.Resolved = true;
      }

      return filterLine;
    }

    private bool TryParseBoolean(string value, out bool result)
    {

      // Accepts the integers 0 and 1, then "yes" or "no" in any case, then anything bool.TryParse
      // accepts, such as "True". "2" parses as an integer but is not 0 or 1, so it falls through
      // and is rejected with result false.
      int i = -1;
      if (int.TryParse(value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out i))
      {
        if (i == 0 || i == 1)
        {
          result = Convert.ToBoolean(i);
          return true;
        }
      }

      if (value.Equals("yes", StringComparison.OrdinalIgnoreCase))
      {
        result = true;
        return true;
      }
      else if (value.Equals("no", StringComparison.OrdinalIgnoreCase))
      {
        result = false;
        return true;
      }
      else if (Boolean.TryParse(value, out result))
      {
        return true;
      }

      return false;
    }
    #endregion End HelperMethods
    /// <summary>
    /// Resolve a <see cref="FilterLine"/>
    /// </summary>
    /// <param name="filterLine"></param>
    /// <returns></returns>
    public IResolvable ResolveFilter(FilterLine filterLine)
    {
      // A line that is already resolved is returned as is; otherwise it is resolved in place and
      // the same object is returned.
      if (!filterLine.Resolved)
      {
        ResolverSharePointFilter(filterLine);
      }

      return filterLine;
    }

    /// <summary>
    /// Resolve a <see cref="FilterGroup"/>
    /// </summary>
    /// <param name="filterGroup"></param>
    /// <returns></returns>
    public IResolvable ResolveFilterGroup(FilterGroup filterGroup)
    {
      // An empty group is returned without any change to its Resolved or ResolvedValue.
      if (filterGroup.Items.Count == 0)
      {
        return filterGroup;
      }
      // Items is reversed in place, and a copy is passed on. When that copy holds more than one
      // item, LogicalOperatorResolve reverses it again, so the lines are combined in their stored
      // order. The group's own Items list stays reversed but keeps all its members.
      filterGroup.Items.Reverse();
      IResolvable filterGroupResult = Resolve(filterGroup.Items.ToList());
      filterGroup.Resolved = filterGroupResult.Resolved;
      filterGroup.ResolvedValue = filterGroupResult.ResolvedValue;
      return filterGroup;
    }

    /// <summary>
    /// Resolve a list of <see cref="IResolvable"/>
    /// </summary>
    /// <param name="resolvables"></param>
    /// <returns></returns>
    public IResolvable Resolve(List<IResolvable> resolvables)
    {
      // Walks the list with a single enumerator for as long as any item is unresolved. A non-empty
      // nested group is resolved recursively on its own Items list, which that recursion reorders,
      // and takes on the result's value, flag and operator. The first item that is anything else
      // sends the whole list to LogicalOperatorResolve, starting with And.
      var enumeratorResolvables = resolvables.GetEnumerator();
      while (resolvables.Any(x => x.Resolved == false))
      {
        enumeratorResolvables.MoveNext();
        var filter = enumeratorResolvables.Current;

        if (filter is FilterGroup && ((filter as FilterGroup).Items.Count > 0))
        {
          var result = this.Resolve(((filter as FilterGroup).Items));
          filter.ResolvedValue = result.ResolvedValue;
          filter.Resolved = result.Resolved;
          filter.LogicalOperator = result.LogicalOperator;
        }
        else
        {
          enumeratorResolvables.MoveNext();
          return LogicalOperatorResolve(this, resolvables, LogicalOperator.And);
        }
      }

      // When everything was already resolved, a single item is returned as is, and several items
      // are combined by LogicalOperatorResolve starting with And.
      if (resolvables.Count == 1)
      {
        return resolvables.First();
      }
      return LogicalOperatorResolve(this, resolvables, LogicalOperator.And);
    }

    /// <summary>
    /// Resolve a list of <see cref="IResolvable"/>
    /// </summary>
    /// <param name="resolver"></param>
    /// <param name="resolvables"></param>
    /// <param name="firstIteration"></param>
    /// <returns></returns>
    public IResolvable LogicalOperatorResolve(Resolver resolver, List<IResolvable> resolvables, LogicalOperator firstIteration)
    {
      // Each item's LogicalOperator joins it to the next item. The list is reversed on entry, and
      // the head is then examined repeatedly. Example: stored items [A And, B Or, C None] arriving
      // from ResolveFilterGroup. The And pass merges A and B into AB, which carries Or; the Or
      // pass then merges AB and C, giving (A && B) || C.
      resolvables.Reverse();

      for (int i = 0; i < resolvables.Count; i++)
      {
        // A pass ends when no item carries the current operator or only one item remains.
        if (resolvables.Any(x => x.LogicalOperator == firstIteration) == false || resolvables.Count == 1)
        {
          break;
        }
        
        var resolvable = resolvables[i];
        if (resolvable.LogicalOperator == firstIteration)
        {
          // The head is merged with its neighbour through the pair overload, which resolves either
          // operand that is not yet resolved.
          var resolvableRight = resolvables[i + 1];
          var resolved = LogicalOperatorResolve(this, resolvable, resolvableRight); 
          resolvables.Remove(resolvable);
          resolvables.Remove(resolvableRight);
          resolvables.Add(resolved);
          // The two operands leave the list and the merged item is added at the back, so each
          // merge shrinks the list by one. The i-- cancels the loop's i++, keeping the index at 0.
          i--;
        }
        else
        {
          // A head with a different operator is rotated to the back so the next item comes to the
          // front.
          resolvables.Remove(resolvable);
          resolvables.Add(resolvable);
          i--;
        }
      }

      // A single survivor is returned, and it resolves itself first if it never went through a
      // merge.
      if (resolvables.Count == 1)
      {
        if (resolvables.First().Resolved)
        {
          return resolvables.First();
        }
        return resolvables.First().Resolve(this);
      }

      // Items are still left after the And pass, so an Or pass runs on them, and that pass
      // reverses the list again.
      return LogicalOperatorResolve(this, resolvables, LogicalOperator.Or);
    }

    /// <summary>
    /// Resolve a <see cref="IResolvable"/>
    /// </summary>
    /// <param name="first"></param>
    /// <param name="second"></param>
    /// <param name="resolver"></param>
    /// <returns></returns>
    public IResolvable LogicalOperatorResolve(Resolver resolver, IResolvable first, IResolvable second)
    {
      if (first.Resolved == false)
      {
        first = first.Resolve(resolver);
      }
      if (second.Resolved == false)
      {
        second = second.Resolve(resolver);
      }
      // The merged item's name records its parts, for example "[A]_And_[B]".
      var result = new Resolvable($"[{first.Name}]" + "_" + $"{first.LogicalOperator}" + "_" + $"[{second.Name}]");

      // The pair is joined with the first item's operator. The result inherits the second item's
      // operator so that it can join whatever followed the second item.
      result.ResolvedValue = GetLogicalOperatorSwitchResult(first.ResolvedValue, second.ResolvedValue, first.LogicalOperator);
      result.Resolved = true;
      result.LogicalOperator = second.LogicalOperator;

      return result;
    }

    /// <summary>
    /// Get the result of a AND/OR operation
    /// </summary>
    /// <param name="leftValue"></param>
    /// <param name="rightValue"></param>
    /// <param name="lop"><see cref="LogicalOperator"/></param>
    /// <returns></returns>
    public bool GetLogicalOperatorSwitchResult(bool leftValue, bool rightValue, LogicalOperator lop)
    {
      // And and Or give the usual boolean results. None throws a plain Exception, and any other
      // value yields false.
      switch (lop)
      {
        case LogicalOperator.And:
          return (leftValue && rightValue);
        case LogicalOperator.Or:
          return (leftValue || rightValue);
        case LogicalOperator.None:
          throw new Exception();
        default:
          return false;
      }
    }
  }
}
