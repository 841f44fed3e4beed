/*
 * Turns a filter definition held in XML into a SmartObject LogicalFilter tree. The constructor
 * selects each Filters/Filter element into IteratorValue, and ReturnManyFilters builds one filter
 * per element and joins the results with And. BuildFilter walks an element recursively: And, Or
 * and Bracket nodes combine their children, and any other node is a comparison. For a comparison,
 * ConstructFilter turns both operands into a property or value expression, typed from the
 * properties of SmartObjectToInspect or SmartObjectListToInspect, and GetFilter maps the
 * comparison name to its filter class. Set the inspect properties before calling
 * ReturnManyFilters, because property operands are resolved against them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml.XPath;

using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.BaseClasses;
using SourceCode.SmartObjects.Client.Filters;

namespace SourceCode.Forms.AppFramework
{
  public class FormsGetFilterFromXml
  {
    /// <summary>
    /// Carries one built operand with the property type it resolved to and whether it came from an
    /// object property or a literal value, so BuildFilter can type the opposite operand to match.
    /// </summary>
    private class FilterWrapper : IDisposable
    {
      public Filter Filter { get; set; }
      public PropertyType PropertyType { get; set; }
      public FilterContextType ContextType { get; set; }
      public void Dispose()
      {
        Filter = null;
      }
    }

    /// <summary>
    /// The values match the SourceType attribute of an operand node, which ConstructFilter parses
    /// ignoring case.
    /// </summary>
    private enum FilterContextType
    {
      ObjectProperty,
      Value
    }

    public XPathNodeIterator IteratorValue { get; set; }

    /// <summary>
    /// A single object whose ResultName and properties resolve property operands; it is checked
    /// before SmartObjectListToInspect.
    /// </summary>
    public SmartObject SmartObjectToInspect { get; set; }

    /// <summary>
    /// When set, property operands not matched on SmartObjectToInspect are looked up here, and the
    /// resulting expressions keep the whole object-qualified SourceID.
    /// </summary>
    public SmartObjectList SmartObjectListToInspect { get; set; }

    /// <summary>
    /// Parses the XML and keeps an iterator over every Filter element under the Filters root; for a
    /// null or empty string IteratorValue stays unset and must be assigned before ReturnManyFilters
    /// is called.
    /// </summary>
    internal FormsGetFilterFromXml(string filterXml)
    {
      if (!String.IsNullOrEmpty(filterXml))
      {
        var reader = new StringReader(filterXml);
        var settings = XmlHelper.DefaultReaderSettings;
        settings.IgnoreWhitespace = true;
        var xPathDocument = XmlHelper.CreateXPathDocument(reader, settings);
        var navigator = xPathDocument.CreateNavigator();
        var iterator = navigator.Select("Filters/Filter");
        IteratorValue = iterator;
      }
    }

    /// <summary>
    /// Returns null when there are no Filter elements or none of them yields a filter, returns the
    /// single filter when exactly one does, and otherwise returns an And tree over all of them.
    /// </summary>
    public LogicalFilter ReturnManyFilters()
    {
      var lstFilters = new List<LogicalFilter>();
      And topLevelOperator = null;

      // no filter, no criteria
      if (IteratorValue.Count == 0) { return null; }

      // check all the and/or conditions
      while (IteratorValue.MoveNext())
      {
        // Working on a clone and moving back to the parent afterwards leaves IteratorValue's own
        // position in place for the next MoveNext.
        var toEval = IteratorValue.Clone();
        // Steps from the Filter element to its first child, the top operator or comparison node
        // that BuildFilter starts from.
        toEval.Current.MoveToFirstChild();

        // Null results, such as a comparison whose property cannot be resolved, are left out
        // instead of failing the whole set.
        var tempFilter = BuildFilter(toEval.Current);
        if (tempFilter != null)
        {
          lstFilters.Add(tempFilter);
        }
        toEval.Current.MoveToParent();
      }

      if (lstFilters.Count == 1) { return lstFilters[0]; }

      // Go through the filter list and create the And operators
      for (int i = 0; i < (lstFilters.Count) - 1; i = i + 2)
      {
        // Each pass pairs two entries and appends the pair to the same list, so the loop runs
        // until one And covers everything. For A, B, C it adds And(A,B), then And(C, And(A,B)),
        // which is returned. For A, B, C, D the last entry is And(And(A,B), And(C,D)).
        topLevelOperator = new And(lstFilters[i], lstFilters[i + 1]);
        lstFilters.Add(topLevelOperator);
      }
      //if there was odd number of filters, the last filter is added to the And operator
      return topLevelOperator;

    }

    /// <summary>
    /// Builds the filter for one node, recursing into its children, and returns null when nothing
    /// under the node can be resolved. The navigator is left on the second child, and the And and
    /// Or loops below continue from there.
    /// </summary>
    private LogicalFilter BuildFilter(XPathNavigator Node)
    {
      LogicalFilter conditionContext = null;
      LogicalFilter leftSideConditionContext = null;
      LogicalFilter rightSideConditionContext = null;
      LogicalFilter moreFilters = null;

      // Upper-casing lets the node name match the case labels here and in GetFilter however the
      // XML cases it.
      string filterName = Node.Name.ToUpperInvariant();

      Node.MoveToFirstChild();
      XPathNavigator child1 = Node.Clone();
      // If there is no second child, MoveToNext leaves the navigator where it is, so child2 is a
      // copy of child1.
      Node.MoveToNext();
      XPathNavigator child2 = Node.Clone();

      switch (filterName)
      {
        case "AND":
          leftSideConditionContext = BuildFilter(child1);
          rightSideConditionContext = BuildFilter(child2);
          // A side that yields null is dropped: if one side is null the other is used alone, and
          // only when both exist are they joined with And.
          conditionContext = leftSideConditionContext;

          // now we have to check if we have more than just 2 filters
          if (conditionContext == null) { conditionContext = rightSideConditionContext; }
          if (leftSideConditionContext != null && rightSideConditionContext != null)
          {
            conditionContext = new And(leftSideConditionContext, rightSideConditionContext);
          }

          // there are more filters!
          while (Node.MoveToNext())
          {
            // Node still sits on the second child, so this loop picks up the third and later
            // children and folds each in from the left: children X, Y, Z become And(And(X, Y), Z).
            var tempNode = Node.Clone();
            moreFilters = BuildFilter(tempNode);
            if (moreFilters != null)
            {
              if (conditionContext == null)
              {
                conditionContext = moreFilters;
              }
              else
              {
                conditionContext = new And(conditionContext, moreFilters);
              }
            }
          }
          break;

        case "OR":
          leftSideConditionContext = BuildFilter(child1);
          rightSideConditionContext = BuildFilter(child2);
          // Uses the same null handling and left folding as the And case, but with Or: children X,
          // Y, Z become Or(Or(X, Y), Z).
          conditionContext = leftSideConditionContext;

          // now we have to check if we have more than just 2 filters
          if (conditionContext == null) { conditionContext = rightSideConditionContext; }
          if (leftSideConditionContext != null && rightSideConditionContext != null)
          {
            conditionContext = new Or(leftSideConditionContext, rightSideConditionContext);
          }

          // there are more filters!
          while (Node.MoveToNext())
          {
            var tempNode = Node.Clone();
            moreFilters = BuildFilter(tempNode);
            if (moreFilters != null)
            {
              if (conditionContext == null)
              {
                conditionContext = moreFilters;
              }
              else
              {
                conditionContext = new Or(conditionContext, moreFilters);
              }
            }
          }

          break;

        case "BRACKET":
          // There is only ever 1 lot of bracket
          Node.MoveToParent();
          // Returns to the bracket node and then to its first child, whose filter becomes the
          // bracket's result; later siblings are not read.
          Node.MoveToFirstChild();
          conditionContext = BuildFilter(Node);
          break;

        default:
          // equals, startswith, contains etc..
          var propType = PropertyType.Unknown;
          FilterWrapper leftSideFilter;
          // The left operand is built first with no known type; if it is an unresolved property,
          // the whole comparison is dropped by returning null.
          leftSideFilter = ConstructFilter(child1, propType);
          if (leftSideFilter == null) { return null; }

          // process the column.
          if (leftSideFilter.ContextType == FilterContextType.ObjectProperty)
          {
            // A property on the left passes its type to the right operand, so a literal value is
            // created with that type, for example getting the DateTime conversion.
            propType = leftSideFilter.PropertyType;
          }

          // now, the value filter
          var rightSideFilter = ConstructFilter(child2, propType);
          if (rightSideFilter == null) { return null; }

          // When the property is on the right and the literal on the left, the left operand is
          // rebuilt now that the property's type is known, so both orderings give typed values.
          if (rightSideFilter.ContextType == FilterContextType.ObjectProperty
              && leftSideFilter.ContextType == FilterContextType.Value)
          {
            propType = rightSideFilter.PropertyType;
            leftSideFilter = ConstructFilter(child1, propType);
          }

          // filterName is the comparison's element name, and an unknown name makes GetFilter
          // throw.
          conditionContext = GetFilter(filterName, leftSideFilter.Filter, rightSideFilter.Filter);

          break;
      }
      return conditionContext;
    }

    /// <summary>
    /// Builds one operand from a node's SourceType attribute and returns null only when an object
    /// property cannot be matched, after logging it. propType is the type already known from the
    /// other operand and is kept as parentPropType for the DateTime check on values.
    /// </summary>
    private FilterWrapper ConstructFilter(XPathNavigator currentNode, PropertyType propType)
    {
      var wrapper = new FilterWrapper();
      PropertyType parentPropType = propType;

      if (currentNode != null)
      {
        string strSrcType = currentNode.GetAttribute("SourceType", String.Empty);

        // Enum.Parse ignores case here but throws if the attribute is missing or names neither
        // ObjectProperty nor Value.
        var filterContextType = (FilterContextType)Enum.Parse(typeof(FilterContextType), strSrcType, true);
        wrapper.ContextType = filterContextType;

        switch (filterContextType)
        {
          case FilterContextType.ObjectProperty:

            var strSrcID = currentNode.GetAttribute("SourceID", String.Empty);
            // SourceID is read as an object name and a property name split on dots; the first
            // segment is matched against ResultName and the second against the property names, so
            // an ID without a dot has no second segment.
            string objectName = strSrcID.Split('.')[0];
            string objectProperty = strSrcID.Split('.')[1];

            bool BindControl = false;

            // Names are compared upper-cased in the invariant culture, so matching ignores case; a
            // name that does not match the single object falls through to the list.
            if (SmartObjectToInspect != null && SmartObjectToInspect.ResultName.ToString(CultureInfo.InvariantCulture).ToUpperInvariant() == objectName.ToUpperInvariant())
            {
              if (SmartObjectToInspect.Properties.GetIndexbyName(objectProperty) != -1)
              {
                propType = SmartObjectToInspect.Properties[objectProperty].Type;
                BindControl = true;
              }
            }
            else if (SmartObjectListToInspect != null)
            {
              // Stops at the first object with a matching name, whether or not that object has the
              // property.
              foreach (SmartObject objSO in SmartObjectListToInspect.SmartObjectsList)
              {
                if (objSO.ResultName.ToString(CultureInfo.InvariantCulture).ToUpperInvariant() == objectName.ToUpperInvariant())
                {
                  if (objSO.Properties.GetIndexbyName(objectProperty) != -1)
                  {
                    propType = objSO.Properties[objectProperty].Type;
                    BindControl = true;
                  }
                  break;
                }
              }
            }
            // An unmatched property is logged with an object name. When the segment after the
            // first underscore of the object name parses as a GUID, that name is resolved through
            // the forms helper; otherwise the unknown-text phrase is used. The operand is then
            // dropped, and a failure while resolving or logging is itself logged before null is
            // returned.
            if (!BindControl)
            {
              try
              {
                var objectSource = Resources.CommonPhrases.UnknownText;
                var splitObjectSource = objectName.Split('_');
                if (splitObjectSource.Length > 1)
                {
                  Guid objectSourceGuid;
                  if (Guid.TryParse(splitObjectSource[1], out objectSourceGuid))
                  {
                    objectSource = ConnectionClass.GetFormsHelper(Global.EnabledFeatures).ResolveGuidToName(objectSourceGuid, ItemType.SmartObject);
                  }
                }
                Logging.Instance.WriteToLog(LoggingCategoryType.RuntimeMessages, string.Format(RuntimeMessages.UnableToApplyFilter, objectSource), LogType.Information);
              }
              catch (Exception ex)
              {
                Logging.Instance.WriteToLog(LoggingCategoryType.RuntimeMessages, ex.Message, LogType.Information);
              }
              return null;
            }
            wrapper.PropertyType = propType;
            Filter filter;
            // With a list the expression uses the whole SourceID; otherwise it uses only the
            // property name.
            if (SmartObjectListToInspect != null)
            {
              filter = new PropertyExpression(strSrcID, propType);
            }
            else
            {
              filter = new PropertyExpression(objectProperty, propType);
            }
            wrapper.Filter = filter;
            break;

          case FilterContextType.Value:
            string strDataType = currentNode.GetAttribute("DataType", String.Empty);
            // Enum.IsDefined is case-sensitive, so DataType replaces propType only when it exactly
            // matches a PropertyType name; otherwise the type passed in is kept.
            if (Enum.IsDefined(typeof(PropertyType), strDataType))
            {
              propType = (PropertyType)Enum.Parse(typeof(PropertyType), strDataType, true);
            }

            string strValue = null;
            // A missing SourceValue element leaves the value null.
            XPathNavigator srcValueNavigator = currentNode.SelectSingleNode("SourceValue");
            if (srcValueNavigator != null)
            {
              strValue = srcValueNavigator.Value;
            }

            object objValue = strValue;

            //do the yesno thingymabob
            if (propType == PropertyType.YesNo)
            {
              objValue = FormRuntime.ReturnYesNo(strValue);
            }
            else if (parentPropType == PropertyType.DateTime || propType == PropertyType.DateTime)
            {
              // Either side being DateTime triggers the conversion: text in the universal sortable
              // "u" form is read as UTC and rewritten as local time in the "s" form without an
              // offset, and text that does not parse exactly is passed on unchanged.
              DateTime tempDate = new DateTime();
              if (DateTime.TryParseExact(strValue, "u", null, DateTimeStyles.AssumeUniversal, out tempDate))
              {
                objValue = tempDate.ToLocalTime().ToString("s");
              }
            }

            // propType can still be Unknown here when neither operand supplied a type.
            Filter vFilter = new ValueExpression(objValue, propType);
            wrapper.PropertyType = propType;
            wrapper.Filter = vFilter;
            break;
        }
      }
      return wrapper;
    }

    /// <summary>
    /// Maps a comparison name, in any case, to a filter over the two operands; inclusive
    /// comparisons become an Or of equals and the strict comparison, and unrecognised names throw.
    /// </summary>
    private static LogicalFilter GetFilter(string filterName, Filter leftFilter, Filter rightFilter)
    {
      Logging.Instance.WriteToLog(LoggingCategoryType.RuntimeMessages, "FormsGetFilterFromXml", "GetFilter", filterName, LogType.Debug);
      switch (filterName.ToUpperInvariant())
      {
        case "GTEQ":
        case "GREATERTHANEQUALS":
          // The same operand instances are reused in both branches of the Or.
          return new Or(GetFilter("eq", leftFilter, rightFilter), GetFilter("gt", leftFilter, rightFilter));
        case "LTEQ":
        case "LESSTHANEQUALS":
          return new Or(GetFilter("eq", leftFilter, rightFilter), GetFilter("lt", leftFilter, rightFilter));

        case "GT":
        case "GREATERTHAN":
          return new GreaterThan(leftFilter, rightFilter);

        case "LT":
        case "LESSTHAN":
          return new LessThan(leftFilter, rightFilter);

        case "EQ":
        case "EQUALS":
          return new Equals(leftFilter, rightFilter);

        case "STARTSWITH":
          return new StartsWith(leftFilter, rightFilter);

        case "ENDSWITH":
          return new EndsWith(leftFilter, rightFilter);

        case "CONTAINS":
          return new Contains(leftFilter, rightFilter);

        case "NOTEQUALS":
          return new Not(new Equals(leftFilter, rightFilter));

        // Blank checks use only the left operand and ignore the right one.
        case "ISBLANK":
          return new IsNull(leftFilter);

        case "ISNOTBLANK":
          return new Not(new IsNull(leftFilter));

        default:
          throw new Exception(Resources.SOAPI.errUFilter);
      }
    }
  }
}
