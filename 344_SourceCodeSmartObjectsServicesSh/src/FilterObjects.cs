using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Xml.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common
{
    using SourceCode.SmartObjects.Client;
    using SourceCode.SmartObjects.Client.Filters;

    /// <summary>
    /// Helper Class for Filters
    /// </summary>
    public static class FilterObjects
    {
        /// <summary>
        /// Get the property type of the particular property
        /// </summary>
        /// <param name="type">Property Type string - given by the Property.SOType</param>
        /// <returns>PropertyType</returns>
        private static PropertyType GetPropertyType(string type)
        {
            // Matching ignores case. An unknown type string falls back to Text rather than
            // failing; a null type throws.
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

        /// <summary>
        /// Return the logical filter for the specific string
        /// This is parsed in to the class
        /// </summary>
        /// <param name="elementName">string language</param>
        /// <param name="propExpression">PropertyExpression</param>
        /// <param name="valueExpression">ValueExpression - can be null if the filter doesn't expect a value</param>
        /// <returns>LogicalFilter</returns>
        private static LogicalFilter GetExpression(string elementName, Filter propExpression, Filter valueExpression)
        {
            // IsNull is the only operator built without a value expression. Unknown names return
            // null, so callers get a null filter instead of an error.
            switch (elementName.ToUpper(CultureInfo.InvariantCulture))
            {
                case "EQUALS":
                    return new Equals(propExpression, valueExpression);
                case "STARTSWITH":
                    return new StartsWith(propExpression, valueExpression);
                case "ENDSWITH":
                    return new EndsWith(propExpression, valueExpression);
                case "CONTAINS":
                    return new Contains(propExpression, valueExpression);
                case "LESSTHAN":
                    return new LessThan(propExpression, valueExpression);
                case "GREATERTHAN":
                    return new GreaterThan(propExpression, valueExpression);
                case "ISNULL":
                    return new IsNull(propExpression);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the logical filter.
        /// </summary>
        /// <param name="filterValue">The filter value.</param>
        /// <returns>Logical Filter</returns>
        public static LogicalFilter GetLogicalFilter(string filterValue)
        {
            // This overload always escapes literal values.
            return FilterObjects.GetLogicalFilter(filterValue, true);
        }

        /// <summary>
        /// Creates the logical filter.
        /// </summary>
        /// <param name="filterValue">The filter value.</param>
        /// <param name="encodeInputs">Encode string input values.</param>
        /// <returns>Logical Filter.</returns>
        public static LogicalFilter GetLogicalFilter(string filterValue, bool encodeInputs)
        {
            // A null or empty filter string means no filter. Any other text must be well-formed
            // XML, or XElement.Parse throws.
            if (string.IsNullOrEmpty(filterValue))
            {
                return null;
            }

            return CreateLogicalFilter(XElement.Parse(filterValue), encodeInputs);
        }

        /// <summary>
        /// Create a Logical Filter from the XML
        /// </summary>
        /// <param name="filterXml">The filter XML.</param>
        /// <returns>
        /// Logical Filter representing the XML
        /// </returns>
        private static LogicalFilter CreateLogicalFilter(XElement filterXml)
        {
            // This overload always escapes literal values.
            return CreateLogicalFilter(filterXml, true);
        }

        /// <summary>
        /// Create a Logical Filter from the XML
        /// </summary>
        /// <param name="filterXml">The filter XML.</param>
        /// <param name="encodeInputs">Encode string input values.</param>
        /// <returns>
        /// Logical Filter representing the XML
        /// </returns>
        private static LogicalFilter CreateLogicalFilter(XElement filterXml, bool encodeInputs)
        {
            if (filterXml.Name.ToString().Equals("filterexp", StringComparison.OrdinalIgnoreCase))
            {
                // A "filterexp" wrapper is unwrapped to its first child. An empty wrapper throws
                // InvalidOperationException from First().
                return CreateLogicalFilter(filterXml.Elements().First(), encodeInputs);
            }

            if (filterXml.Name.ToString().Equals("and", StringComparison.OrdinalIgnoreCase))
            {
                And a = new And();
                XElement left = null;
                XElement right = null;
                // The "left" and "right" tags are required, because a missing tag throws
                // NullReferenceException on HasElements. An empty tag leaves that side of the And
                // unset.
                XElement leftTag = filterXml.Element("left");
                if (leftTag.HasElements)
                {
                    left = leftTag.Elements().First();
                    // Nested and/or recurse through CreateLogicalFilter; anything else, including
                    // a NOT, goes to CreateExpressions.
                    if (left.Name.ToString().Equals("or", StringComparison.OrdinalIgnoreCase) || left.Name.ToString().Equals("and", StringComparison.OrdinalIgnoreCase))
                    {
                        a.Left = CreateLogicalFilter(left, encodeInputs);
                    }
                    else
                    {
                        a.Left = CreateExpressions(left, encodeInputs);
                    }
                }

                var rightTag = filterXml.Element("right");
                if (rightTag.HasElements)
                {
                    right = rightTag.Elements().First();
                    if (right.Name.ToString().Equals("and", StringComparison.OrdinalIgnoreCase) || right.Name.ToString().Equals("or", StringComparison.OrdinalIgnoreCase))
                    {
                        a.Right = CreateLogicalFilter(right, encodeInputs);
                    }
                    else
                    {
                        a.Right = CreateExpressions(right, encodeInputs);
                    }
                }

                return a;
            }

            if (filterXml.Name.ToString().Equals("or", StringComparison.OrdinalIgnoreCase))
            {
                // This mirrors the And branch: both sides are required tags, an empty tag leaves
                // the side unset, and only the first child of each tag is used.
                Or o = new Or();

                XElement left = null;
                XElement right = null;
                XElement leftTag = filterXml.Element("left");
                if (leftTag.HasElements)
                {
                    left = leftTag.Elements().First();

                    if (left.Name.ToString().Equals("or", StringComparison.OrdinalIgnoreCase) || left.Name.ToString().Equals("and", StringComparison.OrdinalIgnoreCase))
                    {
                        o.Left = CreateLogicalFilter(left, encodeInputs);
                    }
                    else
                    {
                        o.Left = CreateExpressions(left, encodeInputs);
                    }
                }

                var rightTag = filterXml.Element("right");
                if (rightTag.HasElements)
                {
                    right = rightTag.Elements().First();
                    if (right.Name.ToString().Equals("or", StringComparison.OrdinalIgnoreCase) || right.Name.ToString().Equals("and", StringComparison.OrdinalIgnoreCase))
                    {
                        o.Right = CreateLogicalFilter(right, encodeInputs);
                    }
                    else
                    {
                        o.Right = CreateExpressions(right, encodeInputs);
                    }
                }

                return o;
            }

            // it is a non logical filter construct
            return FilterObjects.CreateExpressions(filterXml, encodeInputs);
        }

        /// <summary>
        /// Create a Single Expression
        /// </summary>
        /// <param name="expressionElement">The expression element.</param>
        /// <returns>
        /// Logical Filter
        /// </returns>
        private static LogicalFilter CreateExpressions(XElement expressionElement)
        {
            // This overload always escapes literal values.
            return CreateExpressions(expressionElement, true);
        }

        /// <summary>
        /// Create a Single Expression
        /// </summary>
        /// <param name="expressionElement">The expression element.</param>
        /// <param name="encodeInputs">Encode string input values.</param>
        /// <returns>Logical Filter.</returns>
        private static LogicalFilter CreateExpressions(XElement expressionElement, bool encodeInputs)
        {
            string element = expressionElement.Name.ToString();

            // Handle special case for not(or())
            if (element.Equals("NOT", StringComparison.OrdinalIgnoreCase))
            {
                // There should be exactly one child, which is the predicate to negate
                XElement predicate = expressionElement.Element("predicate");
                if (predicate != null)
                {
                    // If there is only a child or element, we need to generate an
                    // and(not(x),not(y)) expression instead of not(or(x,y))
                    if (predicate.Element("or") != null)
                    {
                        // Rewrites not(or(x,y)) as and(not(x),not(y)), which is De Morgan's law.
                        // The halves go through CreateLogicalFilter, so an and/or nested inside
                        // either half is rebuilt as a logical filter.
                        var xmlLeft = predicate.Element("or").Element("left");
                        XElement left = xmlLeft.Elements().First();
                        LogicalFilter leftExpression = new Not(CreateLogicalFilter(left, encodeInputs));
                        var xmlRight = predicate.Element("or").Element("right");
                        XElement right = xmlRight.Elements().First();
                        LogicalFilter rightExpression = new Not(CreateLogicalFilter(right, encodeInputs));
                        And and = new And(leftExpression, rightExpression);
                        return and;
                    }

                    // A predicate without an "or" child negates only its first element. A NOT with
                    // no predicate element falls through and returns null.
                    XElement predicateChild = predicate.Elements().First();
                    return new Not(CreateLogicalFilter(predicateChild, encodeInputs));
                }
            }
            else if (element.Equals("ISNULL", StringComparison.OrdinalIgnoreCase))
            {
                var name = string.Empty;
                PropertyType soType = PropertyType.Text;
                // This checks whether "property" is a direct child. When it is, the property
                // expression is read from inside it; otherwise a "propertyexp" child is read
                // directly. If neither is found, the filter tests a property with an empty name
                // and Text type.
                var condition = expressionElement.Elements().Contains(expressionElement.Element("property"));
                if (condition)
                {
                    var property = expressionElement.Element("property");
                    if (property != null)
                    {
                        var propertyExp = property.Element("propertyexp");
                        if (propertyExp != null)
                        {
                            name = propertyExp.Attribute("name").Value;
                            soType = GetPropertyType(propertyExp.Attribute("sotype").Value);
                        }
                    }
                }
                else
                {
                    var propertyExp = expressionElement.Element("propertyexp");
                    if (propertyExp != null)
                    {
                        name = propertyExp.Attribute("name").Value;
                        soType = GetPropertyType(propertyExp.Attribute("sotype").Value);
                    }
                }

                PropertyExpression propExp1 = new PropertyExpression(name, soType);
                return GetExpression(element, propExp1, null);
            }
            else
            {
                string name = string.Empty;
                PropertyType soType = PropertyType.Text;

                var xmlLeft = expressionElement.Element("left");
                XElement left;
                if (xmlLeft != null)
                {
                    left = xmlLeft.Element("propertyexp");
                    if (left != null)
                    {
                        name = left.Attribute("name").Value;
                        soType = GetPropertyType(left.Attribute("sotype").Value);
                    }
                }

                // Names ending in "_Value" (case-insensitive) or containing "_x003a_" count as
                // lookup fields. Only the case-sensitive "_Value" is stripped, so a name like
                // "Owner_value" is recorded unchanged. For example, "Owner_Value" becomes "Owner"
                // both in the list and in the property expression built below.
                if (name.EndsWith("_Value", StringComparison.OrdinalIgnoreCase) || name.ToLower().Contains("_x003a_"))
                {
                    name = name.Replace("_Value", string.Empty);
                    // The list is static and only ever added to, so names from every call
                    // accumulate, each name once. Callers share it for the whole process
                    // lifetime.
                    lock (LookupAlphaNumericFields)
                    {
                        if (!LookupAlphaNumericFields.Contains(name))
                        {
                            LookupAlphaNumericFields.Add(name);
                        }
                    }
                }

                var xmlRight = expressionElement.Element("right");
                XElement right;
                if (xmlRight != null)
                {
                    // A "valueexp" on the right side takes priority over a "propertyexp", which is
                    // only tried when no value expression is present. If neither exists the method
                    // returns null.
                    if (xmlRight.Elements().Contains(xmlRight.Element("valueexp")))
                    {
                        right = xmlRight.Element("valueexp");
                        if (right != null)
                        {
                            // The raw text of the element is used as the value with no conversion;
                            // the declared sotype only sets the ValueExpression type.
                            object value = right.Value;
                            if (encodeInputs)
                            {
                                // When encoding is on, only literal values are escaped, using XML
                                // escaping (for example "a<b" becomes "a&lt;b"). Property names
                                // are never escaped.
                                value = SecurityElement.Escape(right.Value);
                            }

                            // The value's own sotype is used here, which may differ from the left
                            // property's type.
                            var type = GetPropertyType(right.Attribute("sotype").Value);

                            PropertyExpression propExp = new PropertyExpression(name, soType);
                            ValueExpression valExp = new ValueExpression(value, type);
                            // An element name GetExpression does not recognise yields null, not an
                            // exception.
                            return GetExpression(element, propExp, valExp);
                        }
                    }

                    XElement xmlRightProperty = xmlRight.Element("propertyexp");
                    if (xmlRightProperty != null)
                    {
                        string valName = xmlRightProperty.Attribute("name").Value;
                        var type = GetPropertyType(xmlRightProperty.Attribute("sotype").Value);

                        PropertyExpression propExpName = new PropertyExpression(name, soType);
                        PropertyExpression propExpValue = new PropertyExpression(valName, type);
                        return GetExpression(element, propExpName, propExpValue);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The lookup alpha numeric fields
        /// </summary>
        public static List<string> LookupAlphaNumericFields = new List<string>();

        /// <summary>
        /// Returns all values that exist within the filter for the specified property name
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="propertyName">The name of the property to get values for</param>
        /// <returns>Filter values</returns>
        public static IEnumerable<ValueExpression> GetValuesByPropertyName(Filter filter, string propertyName)
        {
            List<ValueExpression> values = new List<ValueExpression>();

            // The method walks the And/Or/Not tree depth-first, left before right, so values come
            // back in document order. An Or of two equal comparisons on the same property returns
            // the value twice.
            if (filter is And)
            {
                And andFilter = filter as And;

                // left and right may both return results
                values.AddRange(GetValuesByPropertyName(andFilter.Left, propertyName));
                values.AddRange(GetValuesByPropertyName(andFilter.Right, propertyName));
            }
            else if (filter is Or)
            {
                Or orFilter = filter as Or;

                // left and right may both return results
                values.AddRange(GetValuesByPropertyName(orFilter.Left, propertyName));
                values.AddRange(GetValuesByPropertyName(orFilter.Right, propertyName));
            }
            else if (filter is Not)
            {
                // there will only be a predicate and its value could exists within it
                Not notFilter = filter as Not;
                // Values under a Not are still collected, so a caller cannot tell a negated
                // comparison from a plain one.
                values.AddRange(GetValuesByPropertyName(notFilter.Predicate, propertyName));
            }
            else
            {
                // within a single expression there can either be a match or not.
                // if there is a match, then the value expression will be returned
                ValueExpression value = GetExpressionValueByPropertyName(filter, propertyName);
                if (value != null)
                {
                    values.Add(value);
                }
            }

            return values;
        }

        /// <summary>
        /// Gets the value in the filter that is associated with the specified property name and has a value to compare.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="propertyName">The name of the property to get values for</param>
        /// <returns>The value expression if found</returns>
        private static ValueExpression GetExpressionValueByPropertyName(Filter filter, string propertyName)
        {
            // Only comparisons whose left side is a property and whose right side is a literal
            // contribute a value. A property-to-property comparison passes a null ValueExpression
            // and adds nothing.
            if (filter is Equals)
            {
                Equals eq = filter as Equals;
                return GetValueExpressionByPropertyName(eq.Left as PropertyExpression, eq.Right as ValueExpression, propertyName);
            }

            if (filter is StartsWith)
            {
                StartsWith sw = filter as StartsWith;
                return GetValueExpressionByPropertyName(sw.Left as PropertyExpression, sw.Right as ValueExpression, propertyName);
            }

            if (filter is EndsWith)
            {
                EndsWith ew = filter as EndsWith;
                return GetValueExpressionByPropertyName(ew.Left as PropertyExpression, ew.Right as ValueExpression, propertyName);
            }

            if (filter is Contains)
            {
                Contains c = filter as Contains;
                return GetValueExpressionByPropertyName(c.Left as PropertyExpression, c.Right as ValueExpression, propertyName);
            }

            if (filter is LessThan)
            {
                LessThan lt = filter as LessThan;
                return GetValueExpressionByPropertyName(lt.Left as PropertyExpression, lt.Right as ValueExpression, propertyName);
            }

            if (filter is GreaterThan)
            {
                GreaterThan gt = filter as GreaterThan;
                return GetValueExpressionByPropertyName(gt.Left as PropertyExpression, gt.Right as ValueExpression, propertyName);
            }

            // IsNull logical filter doesn't have a ValueExpression, no values exist for access in this manner
            return null;
        }

        /// <summary>
        /// Gets the ValueExpression.
        /// </summary>
        /// <param name="propertyExpression">The propertyExpression.</param>
        /// <param name="valueExpression">The valueExpression.</param>
        /// <param name="name">The name.</param>
        /// <returns>
        /// Value Expression
        /// </returns>
        private static ValueExpression GetValueExpressionByPropertyName(PropertyExpression propertyExpression, ValueExpression valueExpression, string name)
        {
            // The name match ignores case. A left side that is not a PropertyExpression arrives as
            // null here and throws.
            if (propertyExpression.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                return valueExpression;
            }

            return null;
        }
    }
}
