/*
 * Turns an XML filter description into a tree of SmartObject client filter objects, and reads
 * values back out of such trees. GetLogicalFilter parses the string, then CreateLogicalFilter
 * recurses through filterexp wrappers and and/or nodes. It hands each leaf element to
 * CreateExpressions, which builds comparisons from propertyexp and valueexp children through
 * GetPropertyType and GetExpression. GetValuesByPropertyName goes the other way: it descends And,
 * Or and Not nodes to collect the right-hand values of comparisons on a named property. Every
 * method is static and no state is shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using System.Globalization;


namespace SourceCode.SmartObjects.Services.SharePoint.Common
{
    /// <summary>
    /// Class holding static methods to deal with smart object method filters creation, creating filters expressions
    /// </summary>
    public static class FilterObjects
    {
        #region Private

        /// <summary>
        /// Maps an sotype attribute to a PropertyType, ignoring case under the invariant culture.
        /// An unrecognised name such as "Guid" falls back to Text rather than failing.
        /// </summary>
        private static PropertyType GetPropertyType(string type)
        {
            switch (type.ToUpper(CultureInfo.InvariantCulture))
            {
                case "TEXT":
                    return PropertyType.Text;
                case "NUMBER":
                    return PropertyType.Number;
                case "DECIMAL":
                    return PropertyType.Decimal;
                case "MEMO":
                    return PropertyType.Memo;
                case "YESNO":
                    return PropertyType.YesNo;
                case "DATETIME":
                    return PropertyType.DateTime;
                default:
                    return PropertyType.Text;
            }
        }
    
        #endregion

        #region Private Methods

        /// <summary>
        /// Picks the filter class from the leaf element's own name, ignoring case, so "equals" and
        /// "EQUALS" both give an Equals filter. IsNull takes only the property side, which is why
        /// the isnull branch passes null for the value. Any other name returns null, so an
        /// unsupported operator becomes a null filter for the caller.
        /// </summary>
        private static LogicalFilter GetExpression(string elementName, Filter propExpression, Filter valueExpression)
        {
            switch (elementName.ToUpper(CultureInfo.InvariantCulture))
            {
                case "EQUALS":
                    {
                        return new Equals(propExpression, valueExpression);
                    }
                case "STARTSWITH":
                    {
                        return new StartsWith(propExpression, valueExpression);
                    }
                case "ENDSWITH":
                    {
                        return new EndsWith(propExpression, valueExpression);
                    }
                case "CONTAINS":
                    {
                        return new Contains(propExpression, valueExpression);
                    }
                case "LESSTHAN":
                    {
                        return new LessThan(propExpression, valueExpression);
                    }
                case "GREATERTHAN":
                    {
                        return new GreaterThan(propExpression, valueExpression);
                    }
                case "ISNULL":
                    {
                        return new IsNull(propExpression);
                    }
                default:
                    return null;
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the logical filter.
        /// </summary>
        /// <param name="filterValue">The filter value.</param>
        public static LogicalFilter GetLogicalFilter(string filterValue)
        {
            // Null or empty input is rejected before parsing. Malformed XML throws from
            // XElement.Parse instead.
            if (string.IsNullOrEmpty(filterValue))
                throw new ArgumentNullException("filterValue");
            XElement filterXml = XElement.Parse(filterValue);
            return CreateLogicalFilter(filterXml);
        }

        /// <summary>
        /// Element names here are matched ignoring case, but the left and right children are looked
        /// up exactly as written, in lower case. Example: and(left: equals, right: or(...)) gives
        /// an And whose Left is an Equals and whose Right is an Or built by a further recursive
        /// call.
        /// </summary>
        private static LogicalFilter CreateLogicalFilter(XElement filterXml)
        {
            // A filterexp wrapper adds nothing itself. Only its first child element is converted,
            // and any later siblings are ignored.
            if (filterXml.Name.ToString().Equals("filterexp", StringComparison.OrdinalIgnoreCase))
            {
                XElement nextFilterValue = filterXml.Elements().First();
                return CreateLogicalFilter(nextFilterValue);
            }
            if (filterXml.Name.ToString().Equals("and", StringComparison.OrdinalIgnoreCase))
            {
                // Only the first element inside left and inside right is used. A nested and/or
                // recurses, and anything else is treated as a leaf comparison. An empty left or
                // right element leaves that side of the And unset.
                And and = new And();
                XElement leftValue = null;
                XElement rightValue = null;
                XElement leftElement = filterXml.Element("left");
                if (leftElement.HasElements)
                {
                    leftValue = leftElement.Elements().First();
                    if (leftValue.Name.ToString().Equals("or", StringComparison.OrdinalIgnoreCase) ||
                        leftValue.Name.ToString().Equals("and", StringComparison.OrdinalIgnoreCase))
                    {
                        and.Left = CreateLogicalFilter(leftValue);
                    }
                    else
                    {
                        and.Left = CreateExpressions(leftValue);
                    }
                }
                // The leftElement variable is reused here to hold the right element.
                leftElement = filterXml.Element("right");
                if (leftElement.HasElements)
                {
                    rightValue = leftElement.Elements().First();
                    if (rightValue.Name.ToString().Equals("and", StringComparison.OrdinalIgnoreCase) ||
                        rightValue.Name.ToString().Equals("or", StringComparison.OrdinalIgnoreCase))
                    {
                        and.Right = CreateLogicalFilter(rightValue);
                    }
                    else
                    {
                        and.Right = CreateExpressions(rightValue);
                    }
                }
                return and;
            }
            // Mirrors the And branch, with the same first-child rule and the same unset side when
            // left or right is empty.
            if (filterXml.Name.ToString().Equals("or", StringComparison.OrdinalIgnoreCase))
            {
                Or or = new Or();
                XElement leftValue = null;
                XElement rightValue = null;
                XElement leftElement = filterXml.Element("left");
                if (leftElement.HasElements)
                {
                    leftValue = leftElement.Elements().First();
                    if (leftValue.Name.ToString().Equals("or", StringComparison.OrdinalIgnoreCase) ||
                        leftValue.Name.ToString().Equals("and", StringComparison.OrdinalIgnoreCase))
                    {
                        or.Left = CreateLogicalFilter(leftValue);
                    }
                    else
                    {
                        or.Left = CreateExpressions(leftValue);
                    }
                }
                leftElement = filterXml.Element("right");
                if (leftElement.HasElements)
                {
                    rightValue = leftElement.Elements().First();
                    if (rightValue.Name.ToString().Equals("or", StringComparison.OrdinalIgnoreCase) ||
                        rightValue.Name.ToString().Equals("and", StringComparison.OrdinalIgnoreCase))
                    {
                        or.Right = CreateLogicalFilter(rightValue);
                    }
                    else
                    {
                        or.Right = CreateExpressions(rightValue);
                    }
                }
                return or;
            }
            // Any other name falls through to leaf handling, so a bare comparison such as equals
            // is accepted as the whole filter.
            return CreateExpressions(filterXml);
        }


        /// <summary>
        /// Builds a leaf filter: not, isnull, or a two-sided comparison. Returns null for a shape
        /// it does not recognise. Examples are a not with no predicate child, or a comparison whose
        /// right side holds neither valueexp nor propertyexp.
        /// </summary>
        private static LogicalFilter CreateExpressions(XElement expressionElement)
        {
            string expression = expressionElement.Name.ToString();
            if (expression.Equals("NOT", StringComparison.OrdinalIgnoreCase))
            {
                XElement predicateElement = expressionElement.Element("predicate");
                if (predicateElement != null)
                {
                    // The predicate's first child goes through CreateLogicalFilter, so an and/or
                    // placed directly under not is rebuilt as a logical filter.
                    return new Not(CreateLogicalFilter(predicateElement.Elements().First()));
                }
            }
            else if (expression.Equals("ISNULL", StringComparison.OrdinalIgnoreCase))
            {
                string value = string.Empty;
                PropertyType valueType = PropertyType.Text;

                // Accepts two layouts: isnull/property/propertyexp, or isnull/propertyexp
                // directly. With no property child, Element returns null and Contains(null) is
                // false, so the else branch reads propertyexp directly.
                if (expressionElement.Elements().Contains(expressionElement.Element("property")))
                {
                    XElement propertyElement = expressionElement.Element("property");
                    if (propertyElement != null)
                    {
                        XElement propExpressionElement = propertyElement.Element("propertyexp");
                        if (propExpressionElement != null)
                        {
                            value = propExpressionElement.Attribute("name").Value;
                            valueType = GetPropertyType(propExpressionElement.Attribute("sotype").Value);
                        }
                    }
                }
                else
                {
                    XElement propertyExpressionElement = expressionElement.Element("propertyexp");
                    if (propertyExpressionElement != null)
                    {
                        value = propertyExpressionElement.Attribute("name").Value;
                        valueType = GetPropertyType(propertyExpressionElement.Attribute("sotype").Value);
                    }
                }
                // The element's own name is passed on as the operator, so "IsNull" in any letter
                // case still reaches the IsNull case in GetExpression.
                PropertyExpression propValue = new PropertyExpression(value, valueType);
                return GetExpression(expression, propValue, null);

            }
            else
            {
                #region Left

                string left = string.Empty;
                PropertyType leftType = PropertyType.Text;

                // The left side is read only as a propertyexp. Its name and sotype become the
                // PropertyExpression used with either kind of right side.
                XElement leftElement = expressionElement.Element("left");
                if (leftElement != null)
                {
                    XElement leftProperyExpressionElement = leftElement.Element("propertyexp");
                    if (leftProperyExpressionElement != null)
                    {
                        left = leftProperyExpressionElement.Attribute("name").Value;
                        leftType = GetPropertyType(leftProperyExpressionElement.Attribute("sotype").Value);
                    }
                }
                // A trailing _Value suffix, matched ignoring case, is removed, so a filter on
                // "Category_Value" targets "Category". This is the same suffix that
                // ParseLookupField appends for a lookup's display column.
                if (left.EndsWith("_Value", StringComparison.OrdinalIgnoreCase))
                {
                    left = left.Replace("_Value", string.Empty);
                }
                #endregion

                #region Right

                XElement rightElement = expressionElement.Element("right");

                // A literal valueexp on the right takes precedence over a propertyexp. Its text
                // content becomes the value and its sotype the type: <valueexp
                // sotype="number">5</valueexp> gives ValueExpression("5", Number).
                if (rightElement != null && rightElement.Elements().Contains(rightElement.Element("valueexp")))
                {
                    XElement valueExpressionElement = rightElement.Element("valueexp");
                    if (valueExpressionElement != null)
                    {
                        string value = valueExpressionElement.Value;
                        PropertyType valueType = GetPropertyType(valueExpressionElement.Attribute("sotype").Value);
                        PropertyExpression leftPropValue = new PropertyExpression(left, leftType);
                        ValueExpression rightValue = new ValueExpression(value, valueType);
                        return GetExpression(expression, leftPropValue, rightValue);
                    }
                }
                // Without a valueexp, a propertyexp on the right makes the filter compare two
                // properties with each other.
                if (rightElement != null)
                {
                    XElement rightpropExpressionElement = rightElement.Element("propertyexp");
                    if (rightpropExpressionElement != null)
                    {
                        string value = rightpropExpressionElement.Attribute("name").Value;
                        PropertyType valueType = GetPropertyType(rightpropExpressionElement.Attribute("sotype").Value);
                        PropertyExpression leftPropValue = new PropertyExpression(left, leftType);
                        PropertyExpression rightPropertyValue = new PropertyExpression(value, valueType);
                        return GetExpression(expression, leftPropValue, rightPropertyValue);
                    }
                }

                #endregion
            }
            // Reached for a not without a predicate and for a comparison with no usable right
            // side.
            return null;
        }



        /// <summary>
        /// Return Value expressions with propertyName specified.
        /// </summary>
        /// <param name="filter">The SmartObject Filter.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>Enumerable of Value expression</returns>
        public static IEnumerable<ValueExpression> GetValuesByPropertyName(Filter filter, string propertyName)
        {
            // Walks the tree depth first, left before right, and keeps duplicates. For (Status =
            // "Open" OR Status = "New") AND Owner = "x" with propertyName "status", it returns
            // "Open" then "New".
            var values = new List<ValueExpression>();
            if (filter is And)
            {
                var and = filter as And;
                values.AddRange(GetValuesByPropertyName(and.Left, propertyName));
                values.AddRange((GetValuesByPropertyName(and.Right, propertyName)));
            }
            else if (filter is Or)
            {
                var or = filter as Or;
                values.AddRange(GetValuesByPropertyName(or.Left, propertyName));
                values.AddRange((GetValuesByPropertyName(or.Right, propertyName)));
            }
            else if (filter is Not)
            {
                var not = filter as Not;
                values.AddRange(GetValuesByPropertyName(not.Predicate, propertyName));
            }
            else
            {
                // Leaf filters, and a null side left by an empty left or right element, go here.
                // Neither IsNull nor null matches any type test below, so both contribute nothing.
                ValueExpression value = GetExpressionValueByPropertyName(filter, propertyName);
                if (value != null)
                    values.Add(value);
            }
            return values;
        }

        /// <summary>
        /// Return Value expression with propertyName specified.
        /// </summary>
        /// <param name="filter">The SmartObject Filter.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>Value expression</returns>
        private static ValueExpression GetExpressionValueByPropertyName(Filter filter, string propertyName)
        {
            // Handles the six two-sided comparison types, and returns null for any other filter.
            // The right side is passed only when it is a ValueExpression. A property-to-property
            // comparison therefore supplies null and adds no value even when the name matches.
            if (filter is Equals)
            {
                var equals = filter as Equals;
                return GetValueExpressionByPropertyName(equals.Left as PropertyExpression, equals.Right as ValueExpression, propertyName);
            }
            else if (filter is StartsWith)
            {
                var startsWith = filter as StartsWith;
                return GetValueExpressionByPropertyName(startsWith.Left as PropertyExpression, startsWith.Right as ValueExpression, propertyName);
            }
            else if (filter is EndsWith)
            {
                var startsWith = filter as EndsWith;
                return GetValueExpressionByPropertyName(startsWith.Left as PropertyExpression, startsWith.Right as ValueExpression, propertyName);
            }
            else if (filter is Contains)
            {
                var startsWith = filter as Contains;
                return GetValueExpressionByPropertyName(startsWith.Left as PropertyExpression, startsWith.Right as ValueExpression, propertyName);
            }
            else if (filter is LessThan)
            {
                var startsWith = filter as LessThan;
                return GetValueExpressionByPropertyName(startsWith.Left as PropertyExpression, startsWith.Right as ValueExpression, propertyName);
            }
            else if (filter is GreaterThan)
            {
                var startsWith = filter as GreaterThan;
                return GetValueExpressionByPropertyName(startsWith.Left as PropertyExpression, startsWith.Right as ValueExpression, propertyName);
            }
            return null;
        }

        /// <summary>
        /// Return Value expression with propertyExpression and relatedValueExpression equals to name specified.
        /// </summary>
        /// <param name="propertyExpression">The SmartObject Property Expression.</param>
        /// <param name="valueExpression">The SmartObject Value Expression.</param>
        /// <param name="name">Name for expression to evaluate</param>
        /// <returns>Value expression</returns>
        private static ValueExpression GetValueExpressionByPropertyName(PropertyExpression propertyExpression, ValueExpression valueExpression, string name)
        {
            // The name comparison ignores case, so "status" matches a property named "Status".
            if (propertyExpression.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                return valueExpression;
            }
            return null;
        } 

        #endregion
    }
}
