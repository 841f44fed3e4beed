/*
 * Turns a filter held as XML text into a tree of SmartObject client filter objects, and walks such
 * a tree to collect the values compared against a named property. GetLogicalFilter parses the
 * string and passes the root element to CreateLogicalFilter. CreateLogicalFilter unwraps a
 * filterexp element, builds And and Or nodes recursively from their left and right children, and
 * sends every other element to CreateExpressions, which builds a single comparison or a Not.
 * CreateExpressions reads propertyexp and valueexp children, maps their sotype attributes through
 * GetPropertyType, and turns the element name into a filter class through GetExpression. An
 * optional resolver rewrites each property name as it is read. GetValuesByPropertyName recurses
 * through And, Or and Not and gathers the right-hand values of comparisons whose left property
 * matches.
 */
#pragma warning disable 1591

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using SourceCode.SmartObjects.Client;
    using SourceCode.SmartObjects.Client.Filters;

    public static class FilterObjects
    {
        /// <summary>
        /// Upper-cases with the invariant culture, so "yes/no" and "Yes/No" both give YesNo. Any
        /// unrecognised name falls back to Text, so "Guid" becomes Text. A null type throws,
        /// because ToUpper is called on it.
        /// </summary>
        public static PropertyType GetPropertyType(string type)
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
                case "YES/NO":
                case "TRUE/FALSE":
                    return PropertyType.YesNo;
                case "DATETIME":
                case "DATE/TIME":
                    return PropertyType.DateTime;
                default:
                    return PropertyType.Text;
            }
        }

        /// <summary>
        /// Maps an element name, in any letter case, to a comparison filter over the two operands.
        /// Unknown names return null, and callers pass that null on into And or Or nodes or return
        /// it. For ISNULL the value operand is ignored and propExpression is cast to
        /// PropertyExpression, so any other Filter type throws InvalidCastException.
        /// </summary>
        private static LogicalFilter GetExpression(string elementName, Filter propExpression, Filter valueExpression)
        {
            switch (elementName.ToUpper(CultureInfo.InvariantCulture))
            {
                default:
                    return null;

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
                    return new SourceCode.SmartObjects.Client.Filters.IsNull((PropertyExpression)propExpression);
            }
        }

        public static LogicalFilter GetLogicalFilter(string filterValue)
        {
            // Passes no resolver, so property names stay as written in the XML.
            return GetLogicalFilter(filterValue, null);
        }

        public static LogicalFilter GetLogicalFilter(string filterValue, Func<string, string> propertyNameResolver = null)
        {
            // A null or empty string gives no filter and skips the parse. Malformed XML makes
            // XElement.Parse throw.
            if (string.IsNullOrEmpty(filterValue))
            {
                return null;
            }

            var filterXml = XElement.Parse(filterValue);
            return CreateLogicalFilter(filterXml, propertyNameResolver);
        }

        private static LogicalFilter CreateLogicalFilter(XElement filterXml)
        {
            return CreateLogicalFilter(filterXml, null);
        }

        /// <summary>
        /// Dispatches on the element name, compared case-insensitively. For example, filterexp &gt;
        /// and &gt; (left: equals, right: or &gt; ...) becomes an And whose Right is an Or built by
        /// recursion.
        /// </summary>
        private static LogicalFilter CreateLogicalFilter(XElement filterXml, Func<string, string> propertyNameResolver = null)
        {
            if (filterXml.Name.ToString().Equals("filterexp", StringComparison.OrdinalIgnoreCase))
            {
                // Only the first child of the filterexp wrapper is used. An empty wrapper makes
                // First throw InvalidOperationException.
                return CreateLogicalFilter(filterXml.Elements().First(), propertyNameResolver);
            }

            if (filterXml.Name.ToString().Equals("and", StringComparison.OrdinalIgnoreCase))
            {
                var andLogic = new And();

                XElement leftElement = null;
                XElement rightElement = null;

                // XName lookups are case-sensitive. A missing left child gives null, and
                // HasElements then throws. A left child with no elements leaves andLogic.Left
                // unset. Only the first element inside left is read.
                var eLeft = filterXml.Element("left");
                if (eLeft.HasElements)
                {
                    leftElement = eLeft.Elements().First();
                    // Only nested and and or elements recurse here. Every other element, including
                    // not, goes straight to CreateExpressions, so a filterexp nested at this level
                    // is treated as a comparison.
                    if (leftElement.Name.ToString().Equals("or", StringComparison.OrdinalIgnoreCase) || leftElement.Name.ToString().Equals("and", StringComparison.OrdinalIgnoreCase))
                    {
                        andLogic.Left = CreateLogicalFilter(leftElement, propertyNameResolver);
                    }
                    else
                    {
                        andLogic.Left = CreateExpressions(leftElement, propertyNameResolver);
                    }
                }

                var eRight = filterXml.Element("right");
                if (eRight.HasElements)
                {
                    rightElement = eRight.Elements().First();
                    if (rightElement.Name.ToString().Equals("and", StringComparison.OrdinalIgnoreCase) || rightElement.Name.ToString().Equals("or", StringComparison.OrdinalIgnoreCase))
                    {
                        andLogic.Right = CreateLogicalFilter(rightElement, propertyNameResolver);
                    }
                    else
                    {
                        andLogic.Right = CreateExpressions(rightElement, propertyNameResolver);
                    }
                }

                return andLogic;
            }

            // Builds an Or exactly as the And branch above builds an And.
            if (filterXml.Name.ToString().Equals("or", StringComparison.OrdinalIgnoreCase))
            {
                var orLogic = new Or();

                XElement leftElement = null;
                XElement rightElement = null;

                var eLeft = filterXml.Element("left");
                if (eLeft.HasElements)
                {
                    leftElement = eLeft.Elements().First();
                    if (leftElement.Name.ToString().Equals("or", StringComparison.OrdinalIgnoreCase) || leftElement.Name.ToString().Equals("and", StringComparison.OrdinalIgnoreCase))
                    {
                        orLogic.Left = CreateLogicalFilter(leftElement, propertyNameResolver);
                    }
                    else
                    {
                        orLogic.Left = CreateExpressions(leftElement, propertyNameResolver);
                    }
                }

                var eRight = filterXml.Element("right");
                if (eRight.HasElements)
                {
                    rightElement = eRight.Elements().First();
                    if (rightElement.Name.ToString().Equals("or", StringComparison.OrdinalIgnoreCase) || rightElement.Name.ToString().Equals("and", StringComparison.OrdinalIgnoreCase))
                    {
                        orLogic.Right = CreateLogicalFilter(rightElement, propertyNameResolver);
                    }
                    else
                    {
                        orLogic.Right = CreateExpressions(rightElement, propertyNameResolver);
                    }
                }

                return orLogic;
            }

            // Any element that is not filterexp, and or or is taken as a single comparison or not.
            return CreateExpressions(filterXml, propertyNameResolver);
        }

        private static LogicalFilter CreateExpressions(XElement expressionElement)
        {
            return CreateExpressions(expressionElement, null);
        }

        /// <summary>
        /// Builds one leaf filter from a comparison element. Returns null when the element lacks
        /// the expected shape, such as a NOT without a predicate, or a comparison whose right holds
        /// neither a valueexp nor a propertyexp.
        /// </summary>
        private static LogicalFilter CreateExpressions(XElement expressionElement, Func<string, string> propertyNameResolver)
        {
            var elemName = expressionElement.Name.ToString();

            if (elemName.Equals("NOT", StringComparison.OrdinalIgnoreCase))
            {
                var predicate = expressionElement.Element("predicate");
                if (predicate != null)
                {
                    // The predicate's first child is built through CreateExpressions, not
                    // CreateLogicalFilter, so an and or or element placed there is not turned into
                    // an And or Or.
                    return new SourceCode.SmartObjects.Client.Filters.Not(CreateExpressions(predicate.Elements().First(), propertyNameResolver));
                }
            }
            else
            {
                string leftPropName;
                PropertyType leftPropType;

                // ISNULL takes its property either wrapped in a property element or as a direct
                // propertyexp child. If neither is found, it tests a property with an empty name
                // and Text type.
                if (elemName.Equals("ISNULL", StringComparison.OrdinalIgnoreCase))
                {
                    leftPropName = string.Empty;
                    leftPropType = PropertyType.Text;

                    // Elements never yields null, so this is false when there is no property child
                    // and Element returns null.
                    if (expressionElement.Elements().Contains(expressionElement.Element("property")))
                    {
                        // Property Exp Has Another Elements
                        var prop = expressionElement.Element("property");
                        if (prop != null)
                        {
                            var propExp = prop.Element("propertyexp");
                            if (propExp != null)
                            {
                                // A missing name or sotype attribute makes .Value throw
                                // NullReferenceException.
                                leftPropName = propExp.Attribute("name").Value;
                                if (propertyNameResolver != null)
                                {
                                    leftPropName = propertyNameResolver(leftPropName);
                                }

                                leftPropType = GetPropertyType(propExp.Attribute("sotype").Value);
                            }
                        }
                    }
                    else
                    {
                        var propExp = expressionElement.Element("propertyexp");
                        if (propExp != null)
                        {
                            leftPropName = propExp.Attribute("name").Value;
                            if (propertyNameResolver != null)
                            {
                                leftPropName = propertyNameResolver(leftPropName);
                            }

                            leftPropType = GetPropertyType(propExp.Attribute("sotype").Value);
                        }
                    }

                    // Builds an IsNull around this property, since GetExpression ignores the null
                    // value operand for ISNULL.
                    var exp1 = new PropertyExpression(leftPropName, leftPropType);
                    return GetExpression(elemName, exp1, null);
                }

                // Not ISNULL
                var rightPropName = string.Empty;
                // Despite its name, rightPropName holds the property from the left child. It stays
                // as an empty Text property when left or its propertyexp is missing.
                var rightPropType = PropertyType.Text;

                var el = expressionElement.Element("left");
                if (el != null)
                {
                    var pExp = el.Element("propertyexp");
                    if (pExp != null)
                    {
                        rightPropName = pExp.Attribute("name").Value;
                        if (propertyNameResolver != null)
                        {
                            rightPropName = propertyNameResolver(rightPropName);
                        }

                        rightPropType = GetPropertyType(pExp.Attribute("sotype").Value);
                    }
                }

                // Runs after the resolver, so it applies to the resolved name. EndsWith ignores
                // case but Replace is case-sensitive and removes every occurrence. "Status_Value"
                // becomes "Status", while "Amount_value" passes the check and stays unchanged.
                if (rightPropName.EndsWith("_Value", StringComparison.OrdinalIgnoreCase))
                {
                    rightPropName = rightPropName.Replace("_Value", string.Empty);
                }

                var er = expressionElement.Element("right");

                // A valueexp on the right takes precedence. A propertyexp is only looked at when
                // there is no valueexp.
                if (er != null && er.Elements().Contains(er.Element("valueexp")))
                {
                    // Right Value Exp
                    var rValue = er.Element("valueexp");
                    if (rValue != null)
                    {
                        // Trims the text, so a value of "  " becomes empty and falls into the
                        // empty-value case below.
                        var val = string.IsNullOrEmpty(rValue.Value) ? string.Empty : rValue.Value.Trim();
                        // The value's type comes from the valueexp's own sotype, not from the left
                        // property, so the two types can differ.
                        var type = GetPropertyType(rValue.Attribute("sotype").Value);
                        var exp1 = new PropertyExpression(rightPropName, rightPropType);

                        // An EQUALS with an empty value is rewritten. For a Text or Memo property
                        // it becomes IsNull OR Equals "", so both null and empty strings match.
                        // For any other type it becomes a bare IsNull.
                        if (string.IsNullOrEmpty(val) && elemName.ToUpper().Equals("EQUALS"))
                        {
                            if (exp1.Type == PropertyType.Text || exp1.Type == PropertyType.Memo)
                            {
                                var or = new Or
                                {
                                    Left = GetExpression("ISNULL", exp1, null)
                                };

                                var exp2 = new ValueExpression(val, type);
                                or.Right = GetExpression(elemName, exp1, exp2);
                                return or;
                            }

                            return GetExpression("ISNULL", exp1, null);
                        }

                        // Non-empty values, and empty values with any other operator, give a plain
                        // comparison. An unrecognised operator name gives null.
                        var expV = new ValueExpression(val, type);
                        return GetExpression(elemName, exp1, expV);
                    }
                }

                // Right Property Exp
                if (er != null)
                {
                    // Compares the left property with a second property instead of a literal. The
                    // resolver is applied to this name too, but the "_Value" stripping is not.
                    var rp = er.Element("propertyexp");
                    if (rp != null)
                    {
                        var rightPropName2 = rp.Attribute("name").Value;
                        if (propertyNameResolver != null)
                        {
                            rightPropName2 = propertyNameResolver(rightPropName2);
                        }

                        var rightPropType2 = GetPropertyType(rp.Attribute("sotype").Value);
                        var exp1 = new PropertyExpression(rightPropName, rightPropType);
                        var exp2 = new PropertyExpression(rightPropName2, rightPropType2);
                        return GetExpression(elemName, exp1, exp2);
                    }
                }
            }

            // Reached for a NOT without a predicate, or for a comparison whose right child is
            // missing or holds neither a valueexp nor a propertyexp.
            return null;
        }

        /// <summary>
        /// Traverses depth-first, left before right, so values come back in document order. For
        /// (Name = "A") OR (Name = "B") with propertyName "name", it returns "A" then "B". An unset
        /// child such as a null Left adds nothing, because the null fails every type test and the
        /// leaf lookup returns null.
        /// </summary>
        public static IEnumerable<ValueExpression> GetValuesByPropertyName(Filter filter, string propertyName)
        {
            var valueExpColl = new List<ValueExpression>();

            if (filter is And)
            {
                var andExp = filter as And;
                if (andExp != null)
                {
                    valueExpColl.AddRange(GetValuesByPropertyName(andExp.Left, propertyName));
                    valueExpColl.AddRange(GetValuesByPropertyName(andExp.Right, propertyName));
                }
            }
            else if (filter is Or)
            {
                var orExp = filter as Or;
                if (orExp != null)
                {
                    valueExpColl.AddRange(GetValuesByPropertyName(orExp.Left, propertyName));
                    valueExpColl.AddRange(GetValuesByPropertyName(orExp.Right, propertyName));
                }
            }
            else if (filter is Not)
            {
                var notExp = filter as Not;
                if (notExp != null)
                {
                    valueExpColl.AddRange(GetValuesByPropertyName(notExp.Predicate, propertyName));
                }
            }
            else
            {
                // Leaves that are not one of the six comparisons, such as IsNull, yield null and
                // are skipped.
                var valExp = GetExpressionValueByPropertyName(filter, propertyName);
                if (valExp != null)
                {
                    valueExpColl.Add(valExp);
                }
            }

            return valueExpColl;
        }

        /// <summary>
        /// Left is cast with as, so a comparison whose Left is not a PropertyExpression passes null
        /// on. A property-to-property comparison passes a null value, and the caller then skips it.
        /// The first matching type test wins.
        /// </summary>
        private static ValueExpression GetExpressionValueByPropertyName(Filter filter, string propertyName)
        {
            if (filter is Equals)
            {
                var eqExp = filter as Equals;
                return GetValueExpressionByPropertyName(eqExp.Left as PropertyExpression, eqExp.Right as ValueExpression, propertyName);
            }

            if (filter is StartsWith)
            {
                var eqExp = filter as StartsWith;
                return GetValueExpressionByPropertyName(eqExp.Left as PropertyExpression, eqExp.Right as ValueExpression, propertyName);
            }

            if (filter is EndsWith)
            {
                var eqExp = filter as EndsWith;
                return GetValueExpressionByPropertyName(eqExp.Left as PropertyExpression, eqExp.Right as ValueExpression, propertyName);
            }

            if (filter is Contains)
            {
                var eqExp = filter as Contains;
                return GetValueExpressionByPropertyName(eqExp.Left as PropertyExpression, eqExp.Right as ValueExpression, propertyName);
            }

            if (filter is LessThan)
            {
                var eqExp = filter as LessThan;
                return GetValueExpressionByPropertyName(eqExp.Left as PropertyExpression, eqExp.Right as ValueExpression, propertyName);
            }

            if (filter is GreaterThan)
            {
                var eqExp = filter as GreaterThan;
                return GetValueExpressionByPropertyName(eqExp.Left as PropertyExpression, eqExp.Right as ValueExpression, propertyName);
            }

            return null;
        }

        /// <summary>
        /// Matches names ignoring case. Returns the value operand, which may itself be null, or
        /// null when the name differs.
        /// </summary>
        private static ValueExpression GetValueExpressionByPropertyName(PropertyExpression propertyExpression, ValueExpression valueExpression, string name)
        {
            if (propertyExpression.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                return valueExpression;
            }

            return null;
        }
    }
}
