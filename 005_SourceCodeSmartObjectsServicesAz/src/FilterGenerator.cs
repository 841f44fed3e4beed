/*
 * Turns a filter tree given as XML into a directory query string made of clauses such as "name eq
 * 'x'" joined by And or Or. ParseFilterXML walks the and/or nodes and handles each node's left
 * side before its right side. Leaf comparisons go to ResolveFilterXML, which finds the named
 * property on the generic type T by reflection, converts the value text to that property's type
 * and picks an Add method by operator name. Each Add method checks its inputs, doubles single
 * quotes in string values and appends its clause to the text built so far. The filter string is
 * passed through every call and returned rather than stored, so callers must keep each returned
 * value.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SourceCode.SmartObjects.Services.AzureActiveDirectory
{
    /// <summary>
    /// Builds directory filter text by appending clauses left to right. Only a nested right-side
    /// group is put in parentheses, so a mixed chain such as "a eq 'x' And b eq 'y' Or c eq 'z'"
    /// is grouped by the service's own and/or precedence.
    /// </summary>
    public static class FilterGenerator
    {
        //This function was created to allow that the MetaDataProvider can create its own filters.
        internal static string AddEqualsExpression<T>(string filter, string propertyName, object propertyValue, ExpressionType expressionType = ExpressionType.And)
        {
            // A null value and a value whose text is empty both throw ArgumentNullException, so an
            // empty valueexp never becomes a clause like "x eq ''".
            if (propertyValue == null)
            {
                throw new ArgumentNullException("propertyValue");
            }
            if (String.IsNullOrEmpty(propertyValue.ToString()))
            {
                throw new ArgumentNullException("propertyValue");
            }
            // The name is checked after the value: a null name throws ArgumentNullException and an
            // empty one throws ArgumentException.
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException(string.Format("empty {0}", "propertyName"));
            }

            //quote the filter
            string strPropertyValue = propertyValue as string;
            // Doubling single quotes stops a quote inside the value from closing the literal, e.g.
            // O'Brien becomes 'O''Brien'.
            if (!string.IsNullOrEmpty(strPropertyValue))
            {
                var propertyValueText = new StringBuilder(strPropertyValue);
                propertyValueText.Replace("'", "''");
                propertyValue = propertyValueText.ToString();
            }

            string innerFilter = string.Empty;
            // Only strings are quoted; other values are written as lower-cased text, so a bool
            // true (text "True") gives "p eq true" and an int 5 gives "p eq 5".
            if (propertyValue is string)
            {
                innerFilter = string.Format("{0} eq '{1}'", propertyName, propertyValue.ToString());
            }
            else
            {
                //special cases for boolean expressions which requires a tolower in AAD filter
                innerFilter = string.Format("{0} eq {1}", propertyName, propertyValue.ToString().ToLower());
            }

            // The first clause stands alone; later ones are appended after the enum name "And" or
            // "Or" with no parentheses, e.g. "a eq 'x'" plus b joined by Or gives "a eq 'x' Or b
            // eq 'y'".
            if (string.IsNullOrEmpty(filter))
            {
                filter = innerFilter;
            }
            else
            {
                filter = string.Format("{0} {1} {2}", filter, expressionType.ToString(), innerFilter);
            }

            // The input string is never changed in place, so callers keep the returned text, as
            // the parse methods do by reassigning filterGenerator.
            return filter;
        }


        internal static string AddStartsWithExpression<T>(string filter, string propertyName, object propertyValue, ExpressionType expressionType = ExpressionType.And)
        {
            if (propertyValue == null)
            {
                throw new ArgumentNullException("propertyValue");
            }
            if (String.IsNullOrEmpty(propertyValue.ToString()))
            {
                throw new ArgumentNullException("propertyValue");
            }
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException(string.Format("empty {0}", "propertyName"));
            }
            // startsWith is built only for strings, so a converted number or bool falls back to an
            // eq clause with the same join.
            if (propertyValue.GetType() != typeof(string))
            {
                // only support on strings so let's use an = instead
                return AddEqualsExpression<T>(filter, propertyName, propertyValue, expressionType);
            }

            //quote the filter
            string strPropertyValue = propertyValue as string;
            if (!string.IsNullOrEmpty(strPropertyValue))
            {
                var propertyValueText = new StringBuilder(strPropertyValue);
                propertyValueText.Replace("'", "''");
                propertyValue = propertyValueText.ToString();
            }
            // For the value Jo on displayName this gives startsWith(displayName, 'Jo').
            string innerFilter = string.Format("startsWith({0}, '{1}')", propertyName, propertyValue);

            if (string.IsNullOrEmpty(filter))
            {
                filter = innerFilter;
            }
            else
            {
                filter = string.Format("{0} {1} {2} ", filter, expressionType.ToString(), innerFilter);
            }

            return filter;
        }


        internal static string AddLessThanExpression<T>(string filter, string propertyName, object propertyValue, ExpressionType expressionType = ExpressionType.And)
        {
            if (propertyValue == null)
            {
                throw new ArgumentNullException("propertyValue");
            }
            if (String.IsNullOrEmpty(propertyValue.ToString()))
            {
                throw new ArgumentNullException("propertyValue");
            }
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException(string.Format("empty {0}", "propertyName"));
            }

            //quote the filter
            string strPropertyValue = propertyValue as string;
            if (!string.IsNullOrEmpty(strPropertyValue))
            {
                var propertyValueText = new StringBuilder(strPropertyValue);
                propertyValueText.Replace("'", "''");
                propertyValue = propertyValueText.ToString();
            }
            // The value is inserted without quotes, e.g. 30 on age gives "age le 30".
            string innerFilter = string.Format("{0} le {1}", propertyName, propertyValue);

            if (string.IsNullOrEmpty(filter))
            {
                filter = innerFilter;
            }
            else
            {
                filter = string.Format("{0} {1} {2}", filter, expressionType.ToString(), innerFilter);
            }

            return filter;
        }


        internal static string AddGreaterThanExpression<T>(string filter, string propertyName, object propertyValue, ExpressionType expressionType = ExpressionType.And)
        {
            if (propertyValue == null)
            {
                throw new ArgumentNullException("propertyValue");
            }
            if (String.IsNullOrEmpty(propertyValue.ToString()))
            {
                throw new ArgumentNullException("propertyValue");
            }
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException(string.Format("empty {0}", "propertyName"));
            }

            //quote the filter
            string strPropertyValue = propertyValue as string;
            if (!string.IsNullOrEmpty(strPropertyValue))
            {
                var propertyValueText = new StringBuilder(strPropertyValue);
                propertyValueText.Replace("'", "''");
                propertyValue = propertyValueText.ToString();
            }
            // As in the less-than case, the value is unquoted, e.g. 30 on age gives "age ge 30".
            string innerFilter = string.Format("{0} ge {1}", propertyName, propertyValue);

            if (string.IsNullOrEmpty(filter))
            {
                filter = innerFilter;
            }
            else
            {
                filter = string.Format("{0} {1} {2}", filter, expressionType.ToString(), innerFilter);
            }

            return filter;
        }

        //This Function parses the Filter XML.
        internal static string ParseFilterXML<T>(string filterGenerator, XElement xml)
        {
            //if we start with a property or value we only have two properties to deal with
            if ((xml.Element("and") == null) && ((xml.Element("or")) == null))
            {
                // With no direct and/or child, the element holds a single comparison, which is
                // resolved with an empty join.
                filterGenerator = ResolveFilterXML<T>(filterGenerator, xml, "");
            }
            else
            {
                //Parse every element on xml
                foreach (XElement element in xml.Elements())
                {
                    // Each child is expected to be an and/or node, and its name becomes the join
                    // for a leaf on its right side.
                    string TrimmedElementName = element.Name.ToString();

                    //deal with left join
                    XElement leftElem = element.Element("left");
                    // The left side is handled before the right so that clauses keep the tree's
                    // left-to-right order; a leaf on the left gets an empty join, which only
                    // matters when the filter already has text.
                    if (leftElem != null)
                    {
                        // A nested left group is parsed into the same running filter, so its
                        // clauses are appended flat, without parentheses.
                        if ((leftElem.Element("and") != null) || (leftElem.Element("or") != null))
                            filterGenerator = ParseFilterXML<T>(filterGenerator, leftElem);

                        else
                        {
                            //Call the ResolveFilterXML with the JOIN parameter empty because it's only the Left element
                            filterGenerator = ResolveFilterXML<T>(filterGenerator, leftElem, "");
                        }
                    }

                    //deal with right join
                    XElement rightElem = element.Element("right");
                    if (rightElem != null)
                    {
                        if ((rightElem.Element("and") != null) || (rightElem.Element("or") != null))
                        {
                            //if its nested go recursive
                            string nestedFilter = ParseFilterXML<T>(string.Empty, rightElem);
                            // A nested right group is built from an empty string so that it can be
                            // wrapped whole in parentheses and joined by this node's name, e.g. "a
                            // eq 'x' And (b eq 'y' Or c eq 'z')".
                            ExpressionType nestedJoin = TrimmedElementName.Equals("and", StringComparison.InvariantCultureIgnoreCase) ? ExpressionType.And : ExpressionType.Or;
                            // When nothing comes before the group, it becomes the filter without
                            // parentheses; an empty group adds nothing.
                            if (string.IsNullOrEmpty(filterGenerator))
                                filterGenerator = nestedFilter;
                            else if (!string.IsNullOrEmpty(nestedFilter))
                                filterGenerator = string.Format("{0} {1} ({2})", filterGenerator, nestedJoin.ToString(), nestedFilter);

                        }
                        else
                        {

                            //Call the ResolveFilterXML with the JOIN parameter filled with the element name which can only be AND or OR
                            filterGenerator = ResolveFilterXML<T>(filterGenerator, rightElem, TrimmedElementName);

                        }
                    }
                }
            }
            // Example: an and node whose left is equals on a = x and whose right is equals on b =
            // y returns "a eq 'x' And b eq 'y'".
            return filterGenerator;
        }

        // This method resolves and creates the XML Filter
        internal static string ResolveFilterXML<T>(string filterGenerator, XElement xml, string join)
        {
            // The children of xml are comparison nodes such as equals or greaterthan, each with
            // left and right holding one propertyexp and one valueexp in either order.
            foreach (XElement element in xml.Elements())
            {
                //Get the element name (Valueexp or Propertyexp)
                string TrimmedElementName = element.Name.ToString();
                // Both names stay empty when neither order matches, and such nodes are skipped
                // below.
                string propertyExpName = string.Empty;
                string propertyExpValue = string.Empty;


                //We only want to work with Propertyexp, Valueexp blocks because they are the only ones that have relevant information to the filter
                if (element.Element("left")?.Element("propertyexp") != null && element.Element("right")?.Element("valueexp") != null)
                {
                    //Get the value of the element name attribute
                    propertyExpName = element.Element("left").Element("propertyexp").Attribute("name").Value;
                    // The valueexp text is read as a string here and converted once the property
                    // type is known.
                    propertyExpValue = element.Element("right").Element("valueexp").Value;
                }
                else if (element.Element("left")?.Element("valueexp") != null && element.Element("right")?.Element("propertyexp") != null)
                {
                    //Get the value of the element name attribute
                    propertyExpName = element.Element("right").Element("propertyexp").Attribute("name").Value;
                    propertyExpValue = element.Element("left").Element("valueexp").Value;
                }

                if (!string.IsNullOrEmpty(propertyExpName))
                {
                    var propertyValueConverted = (object)null;
                    // Type.GetProperty matches the name case-sensitively against the public
                    // properties of T; an unknown name gives null and no clause.
                    PropertyInfo clsPropertyInfo = typeof(T).GetProperty(propertyExpName);

                    // A property of T with a simple (convertible) type produces a clause, converted
                    // to that type. Others, such as collections, are skipped.
                    if (clsPropertyInfo != null && typeof(IConvertible).IsAssignableFrom(Nullable.GetUnderlyingType(clsPropertyInfo.PropertyType) ?? clsPropertyInfo.PropertyType))
                    {
                        //So we get the custom class type
                        //This take care of property types that are Nullable
                        Type propertyType = clsPropertyInfo.PropertyType;
                        var propertyUnderlyingType = Nullable.GetUnderlyingType(propertyType);
                        // Convert.ChangeType turns the text into the underlying property type,
                        // e.g. "true" into a bool for a bool? property; text that does not parse,
                        // such as "abc" for an int, throws FormatException.
                        propertyValueConverted = Convert.ChangeType(propertyExpValue, propertyUnderlyingType ?? propertyType);

                        // Any join other than "and", including the empty join passed for left
                        // sides, becomes Or.
                        ExpressionType joinExpression = ExpressionType.Or;
                        if (join.Equals("and", StringComparison.InvariantCultureIgnoreCase))
                            joinExpression = ExpressionType.And;
                        else
                            joinExpression = ExpressionType.Or;

                        // Operator names are compared upper-cased with the invariant culture, so
                        // "Equals" and "equals" both match; a name not listed here leaves the
                        // filter unchanged.
                        switch (TrimmedElementName.ToUpper(CultureInfo.InvariantCulture))
                        {
                            case "EQUALS":
                                {
                                    filterGenerator = AddEqualsExpression<T>(filterGenerator, propertyExpName, propertyValueConverted, joinExpression);
                                    break;
                                }
                            case "STARTSWITH":
                                {
                                    filterGenerator = AddStartsWithExpression<T>(filterGenerator, propertyExpName, propertyValueConverted, joinExpression);
                                    break;
                                }
                            case "ENDSWITH":
                                {
                                    filterGenerator = AddEqualsExpression<T>(filterGenerator, propertyExpName, propertyValueConverted, joinExpression);
                                    break;
                                }
                            case "CONTAINS":
                                {
                                    filterGenerator = AddStartsWithExpression<T>(filterGenerator, propertyExpName, propertyValueConverted, joinExpression);
                                    break;
                                }
                            case "LESSTHAN":
                                {
                                    filterGenerator = AddLessThanExpression<T>(filterGenerator, propertyExpName, propertyValueConverted, joinExpression);
                                    break;
                                }
                            case "GREATERTHAN":
                                {
                                    filterGenerator = AddGreaterThanExpression<T>(filterGenerator, propertyExpName, propertyValueConverted, joinExpression);
                                    break;
                                }
                        }
                    }
                }
            }
            return filterGenerator;
        }

        /// <summary>
        /// Returns false for every name.
        /// </summary>
        private static bool UserPropertyFilterSupported(string propName)
        {
            bool bResult = false;
            return bResult;
        }
    }
}
