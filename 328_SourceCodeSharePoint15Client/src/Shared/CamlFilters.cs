using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;

namespace SourceCode.SharePoint15.Client.Shared
{
    /// <summary>
    /// Class responsible for creating caml filters from smartobject filters
    /// </summary>
    public class CamlFilters
    {
        /// <summary>
        /// This is null when the one-argument constructor is used. Folder values and lookup-type
        /// fields read it.
        /// </summary>
        ClientExecutionPlanContext _clientExecutionPlanContext;
        public CAMLLogicalFilter CAMLLogicalFilter { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="camlLogicalFilter"></param>
        public CamlFilters(CAMLLogicalFilter camlLogicalFilter)
        {
            this.CAMLLogicalFilter = camlLogicalFilter;
        }

        /// <summary>
        /// Constructor with additional parms
        /// </summary>
        /// <param name="camlLogicalFilter"></param>
        /// <param name="clientExecutionPlanContext"></param>
        public CamlFilters(CAMLLogicalFilter camlLogicalFilter, ClientExecutionPlanContext clientExecutionPlanContext)
            : this(camlLogicalFilter)
        {
            _clientExecutionPlanContext = clientExecutionPlanContext;
        }

        /// <summary>
        /// Method to perform the actual caml filter construction
        /// </summary>
        /// <returns></returns>
        public string GetCamlQueryFilter()
        {
            // Test for null filter
            if (CAMLLogicalFilter == null)
                return string.Empty;

            // Build the caml from the smart object operator
            // and leave the rest to the lists and their caml
            // implementations to do the actual filtering
            var returnValue = CreateCamlFilter(CAMLLogicalFilter.LogicalFilter);

            // Callers get an empty string when there is no filter, or "NotSupported" when any part
            // cannot be expressed, and must check for that before using the result as CAML.
            return returnValue;
        }

        /// <summary>
        /// Main method for caml filter construction through recursion
        /// </summary>
        /// <param name="filterObject"></param>
        /// <returns></returns>
        private string CreateCamlFilter(Filter filterObject)
        {
            var _strCAMLBuilder = new StringBuilder();
            string camlOperators;

            // Caml test to see if this is a simple operator or a complex filter object
            if (GetCamlLogicalOperators(filterObject, false, out camlOperators))
            {
                _strCAMLBuilder.Append(camlOperators);
            }
            else
            {
                // "NotSupported" is a sentinel used in place of CAML. Here it comes from a
                // field-to-field Equals and is passed up unchanged, so no partial query is built.
                if (camlOperators.Equals("NotSupported"))
                    return camlOperators;

                // Start of caml define
                _strCAMLBuilder.Append(string.Format(CultureInfo.InvariantCulture, "<{0}>", camlOperators));

                // Only And and Or have children. Any other node that reaches here (an empty
                // element name) gives null, and the whole filter becomes NotSupported.
                var filterObjectLeft = GetNextConditionalFilter(filterObject, true);

                if (filterObjectLeft == null)
                    return "NotSupported";

                // Recurse back to continue the caml define
                var subClause = CreateCamlFilter(filterObjectLeft);

                // A NotSupported from either branch aborts the whole tree, because a half-built
                // And/Or would drop a condition and return more items.
                if (subClause.Equals("NotSupported", StringComparison.OrdinalIgnoreCase))
                    return "NotSupported";

                // The left child is appended before the right, so And(A, B) becomes <And>A
                // B</And>. CAML And/Or take exactly two children, matching the binary filter
                // nodes.
                _strCAMLBuilder.Append(subClause);

                var filterObjectRight = GetNextConditionalFilter(filterObject, false);

                // Recurse back when we reach the end to continue the caml define
                subClause = CreateCamlFilter(filterObjectRight);

                if (subClause.Equals("NotSupported", StringComparison.OrdinalIgnoreCase))
                    return "NotSupported";

                _strCAMLBuilder.Append(subClause);

                // End of caml define
                _strCAMLBuilder.Append(string.Format(CultureInfo.InvariantCulture, "</{0}>", camlOperators));
            }

            var returnValue = _strCAMLBuilder.ToString();

            return returnValue;
        }

        /// <summary>
        /// Determines what expression query to create from the types of objects at the left and right of the operator over ridding the default caml field lookup
        /// </summary>
        /// <param name="filterObject"></param>
        /// <param name="expressionRulesInfo"></param>
        /// <returns></returns>
        private string GetCAMLExpression(Filter filterObject, ExpressionRulesInfo expressionRulesInfo = null)
        {
            var strCAMLBuilder = string.Empty;

            // Dispatch is by exact runtime class name, so subclasses of PropertyExpression or
            // ValueExpression are not recognised.
            switch (filterObject.GetType().Name.ToUpper(CultureInfo.InvariantCulture))
            {
                case "PROPERTYEXPRESSION":
                    {
                        var pfilterObject = (PropertyExpression)filterObject;
                        {
                            // Folder filters compare against FileDirRef, which holds each item's
                            // server-relative folder path, and ignore the LookupId rule. The name
                            // check is case-sensitive, so "folder" gets a normal FieldRef.
                            if (pfilterObject.Name.Equals("Folder"))
                            {
                                strCAMLBuilder = string.Format(CultureInfo.InvariantCulture, "<FieldRef Name=\"{0}\" />", "FileDirRef");
                                return strCAMLBuilder;
                            }
                        }

                        if (expressionRulesInfo != null && expressionRulesInfo.UseLookupIdClause)
                        {
                            strCAMLBuilder = string.Format(CultureInfo.InvariantCulture, "<FieldRef Name=\"{0}\" LookupId=\"TRUE\" />", EscapeCamlText(pfilterObject.Name));
                            return strCAMLBuilder;
                        }

                        strCAMLBuilder = string.Format(CultureInfo.InvariantCulture, "<FieldRef Name=\"{0}\" />", EscapeCamlText(pfilterObject.Name));
                        return strCAMLBuilder;
                    }
                case "VALUEEXPRESSION":
                    {
                        var vfilterObject = (ValueExpression)filterObject;
                        var caml_type = ConvertSoTypeToCAMLType(vfilterObject.Type);

                        if (expressionRulesInfo != null)
                        {
                            // catch for numerical and boolean values
                            vfilterObject.Value = ApplyExpressionRulesInfo(expressionRulesInfo, vfilterObject.Value);

                            // Special case for Folder's where we need to offer a format rule to enable the filter
                            if (expressionRulesInfo.TypeAsString.Equals("FOLDER", StringComparison.OrdinalIgnoreCase))
                            {
                                // FileDirRef holds the full server-relative path, so the list URL
                                // is prefixed. For example, list "/sites/a/Lists/Docs" and value
                                // "/Sub" give "/sites/a/Lists/Docs/Sub". This needs the context
                                // from the two-argument constructor.
                                strCAMLBuilder = string.Format(CultureInfo.InvariantCulture, "<Value Type=\"{0}\">{1}</Value>", EscapeCamlText(expressionRulesInfo.TypeAsString), EscapeCamlText(string.Concat(_clientExecutionPlanContext.PlanData.ListServerRelativeUrl, vfilterObject.Value)));
                                return strCAMLBuilder;
                            }

                            strCAMLBuilder = string.Format(CultureInfo.InvariantCulture, "<Value Type=\"{0}\">{1}</Value>", EscapeCamlText(expressionRulesInfo.TypeAsString), EscapeCamlText(vfilterObject.Value));
                            return strCAMLBuilder;
                        }

                        // IncludeTimeValue is added only when no rules apply. With rules, the
                        // field's own type is used and the attribute is left out.
                        if (caml_type.Equals("DateTime", StringComparison.OrdinalIgnoreCase))
                        {
                            // The extra IncludeTimeValue attribute is required to return correct results
                            strCAMLBuilder = string.Format(CultureInfo.InvariantCulture, "<Value Type=\"{0}\" IncludeTimeValue='TRUE'>{1}</Value>", caml_type, EscapeCamlText(vfilterObject.Value));
                            return strCAMLBuilder;
                        }

                        if (caml_type.Equals("Boolean", StringComparison.OrdinalIgnoreCase))
                        {
                            // Values other than 1/0/yes/no/true/false convert to null, which
                            // formats as an empty Value element.
                            strCAMLBuilder = string.Format(CultureInfo.InvariantCulture, "<Value Type=\"{0}\">{1}</Value>", caml_type, ConvertK2BoolValueToSupportedCamlValue(vfilterObject.Value.ToString()));
                            return strCAMLBuilder;
                        }

                        strCAMLBuilder = string.Format(CultureInfo.InvariantCulture, "<Value Type=\"{0}\">{1}</Value>", caml_type, EscapeCamlText(vfilterObject.Value));
                        return strCAMLBuilder;
                    }
                default:
                    break;
            }

            // Any other expression kind contributes an empty string.
            return strCAMLBuilder;
        }

        /// <summary>
        /// Formats a value with the invariant culture and encodes it for use as CAML element text or attribute value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeCamlText(object value)
        {
            // SecurityElement.Escape turns <, >, &, " and ' into entities, so "A&B" becomes
            // "A&amp;B" and cannot break the markup. The invariant culture writes 1.5 rather than
            // a local 1,5.
            return SecurityElement.Escape(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Method to test if the implicit filter operator should be in an associative format
        /// </summary>
        /// <param name="filterObject"></param>
        /// <param name="isNot"></param>
        /// <param name="returnValue"></param>
        /// <returns></returns>
        private bool GetCamlLogicalOperators(Filter filterObject, bool isNot, out string returnValue)
        {
            // A true result means returnValue is finished CAML or the sentinel. A false result
            // means it is a logical element name to open, or the sentinel.
            var strCAMLBuilder = new StringBuilder();
            var logicalTypes = GetCamlLogicalTypes(filterObject, isNot);

            switch (filterObject.GetType().Name.ToUpper(CultureInfo.InvariantCulture))
            {
                case "EQUALS":
                    var eqfilterObject = (Equals)filterObject;

                    // CAML compares a field with a value only, so comparing two properties cannot
                    // be expressed and is reported as NotSupported.
                    if (eqfilterObject.Left.GetType().Name.Equals("PROPERTYEXPRESSION", StringComparison.OrdinalIgnoreCase) &&
                        eqfilterObject.Right.GetType().Name.Equals("PROPERTYEXPRESSION", StringComparison.OrdinalIgnoreCase))
                    {
                        returnValue = "NotSupported";
                        return false;
                    }

                    // Equals passes the rules to both sides. A lookup or person field on the left
                    // therefore gets LookupId="TRUE", and the value is typed with the field's own
                    // type.
                    var expressionRulesInfo = BuildExpresionRulesInfo(eqfilterObject.Left, eqfilterObject.Right);

                    // Start of caml define
                    strCAMLBuilder.Append(string.Format(CultureInfo.InvariantCulture, "<{0}>", logicalTypes));

                    // Builder query logical operator and query parameters into CAML query string
                    strCAMLBuilder.Append(GetCAMLExpression(eqfilterObject.Left, expressionRulesInfo));
                    strCAMLBuilder.Append(GetCAMLExpression(eqfilterObject.Right, expressionRulesInfo));

                    // End of caml define
                    strCAMLBuilder.Append(string.Format(CultureInfo.InvariantCulture, "</{0}>", logicalTypes));

                    returnValue = strCAMLBuilder.ToString();
                    return true;
                case "STARTSWITH":
                    // CAML has no negated BeginsWith or Contains, so Not over these text operators
                    // yields the NotSupported sentinel.
                    if (isNot)
                    {
                        returnValue = "NotSupported";
                        return true;
                    }

                    var swfilterObject = (StartsWith)filterObject;

                    // Start of caml define
                    strCAMLBuilder.Append(string.Format(CultureInfo.InvariantCulture, "<{0}>", logicalTypes));

                    // Builder query logical operator and query parameters into CAML query string
                    strCAMLBuilder.Append(GetCAMLExpression(swfilterObject.Left));
                    strCAMLBuilder.Append(GetCAMLExpression(swfilterObject.Right));

                    // End of caml define
                    strCAMLBuilder.Append(string.Format(CultureInfo.InvariantCulture, "</{0}>", logicalTypes));

                    returnValue = strCAMLBuilder.ToString();
                    return true;
                case "ENDSWITH":
                    if (isNot)
                    {
                        returnValue = "NotSupported";
                        return true;
                    }

                    var ewfilterObject = (EndsWith)filterObject;
                    // EndsWith is sent as a Contains query on the same operands, and
                    // GetCamlLogicalTypes also maps it to "Contains". The temporary filter is
                    // disposed when the block ends.
                    using (var manipulateFilterObject = new SourceCode.SmartObjects.Client.Filters.Contains(ewfilterObject.Left, ewfilterObject.Right))
                    {
                        // Start of caml define
                        strCAMLBuilder.Append(string.Format(CultureInfo.InvariantCulture, "<{0}>", logicalTypes));

                        // Builder query logical operator and query parameters into CAML query string
                        strCAMLBuilder.Append(GetCAMLExpression(manipulateFilterObject.Left));
                        strCAMLBuilder.Append(GetCAMLExpression(manipulateFilterObject.Right));

                        // End of caml define
                        strCAMLBuilder.Append(string.Format(CultureInfo.InvariantCulture, "</{0}>", logicalTypes));

                        returnValue = strCAMLBuilder.ToString();
                        return true;
                    }
                case "CONTAINS":
                    if (isNot)
                    {
                        returnValue = "NotSupported";
                        return true;
                    }

                    var cfilterObject = (SourceCode.SmartObjects.Client.Filters.Contains)filterObject;

                    // Start of caml define
                    strCAMLBuilder.Append(string.Format(CultureInfo.InvariantCulture, "<{0}>", logicalTypes));

                    // Builder query logical operator and query parameters into CAML query string
                    strCAMLBuilder.Append(GetCAMLExpression(cfilterObject.Left));
                    strCAMLBuilder.Append(GetCAMLExpression(cfilterObject.Right));

                    // End of caml define
                    strCAMLBuilder.Append(string.Format(CultureInfo.InvariantCulture, "</{0}>", logicalTypes));

                    returnValue = strCAMLBuilder.ToString();
                    return true;
                case "LESSTHAN":
                    var ltfilterObject = (SourceCode.SmartObjects.Client.Filters.LessThan)filterObject;
                    var ltexpressionRulesInfo = BuildExpresionRulesInfo(ltfilterObject.Left, ltfilterObject.Right);

                    // Start of caml define
                    strCAMLBuilder.Append(string.Format(CultureInfo.InvariantCulture, "<{0}>", logicalTypes));

                    // Builder query logical operator and query parameters into CAML query string
                    strCAMLBuilder.Append(GetCAMLExpression(ltfilterObject.Left));
                    // Rules reach only the value side here, so the FieldRef never gets LookupId.
                    // The Value element still takes the field's type, such as Percentage or
                    // Boolean.
                    strCAMLBuilder.Append(GetCAMLExpression(ltfilterObject.Right, ltexpressionRulesInfo));

                    // End of caml define
                    strCAMLBuilder.Append(string.Format(CultureInfo.InvariantCulture, "</{0}>", logicalTypes));

                    returnValue = strCAMLBuilder.ToString();
                    return true;
                case "GREATERTHAN":
                    var gtfilterObject = (SourceCode.SmartObjects.Client.Filters.GreaterThan)filterObject;
                    var gtexpressionRulesInfo = BuildExpresionRulesInfo(gtfilterObject.Left, gtfilterObject.Right);

                    // Start of caml define
                    strCAMLBuilder.Append(string.Format(CultureInfo.InvariantCulture, "<{0}>", logicalTypes));

                    // Builder query logical operator and query parameters into CAML query string
                    strCAMLBuilder.Append(GetCAMLExpression(gtfilterObject.Left));
                    strCAMLBuilder.Append(GetCAMLExpression(gtfilterObject.Right, gtexpressionRulesInfo));

                    // End of caml define
                    strCAMLBuilder.Append(string.Format(CultureInfo.InvariantCulture, "</{0}>", logicalTypes));

                    returnValue = strCAMLBuilder.ToString();
                    return true;
                case "ISNULL":
                    var isfilterObject = (SourceCode.SmartObjects.Client.Filters.IsNull)filterObject;

                    // Start of caml define
                    strCAMLBuilder.Append(string.Format(CultureInfo.InvariantCulture, "<{0}>", logicalTypes));

                    // Builder query logical operator and query parameters into CAML query string
                    strCAMLBuilder.Append(GetCAMLExpression(isfilterObject.PropertyExp));

                    // End of caml define
                    strCAMLBuilder.Append(string.Format(CultureInfo.InvariantCulture, "</{0}>", logicalTypes));

                    returnValue = strCAMLBuilder.ToString();
                    return true;
                case "NOT":
                    var notfilterObject = (Not)filterObject;
                    // CAML has no Not element, so Not is folded into its predicate by flipping the
                    // operator: Eq becomes Neq, Lt becomes Geq, Gt becomes Leq and IsNull becomes
                    // IsNotNull.
                    if (!GetCamlLogicalOperators(notfilterObject.Predicate, true, out returnValue))
                        returnValue = "NotSupported";
                    return true;
                default:
                    // Returning false with the element name ("And", "Or" or empty) tells
                    // CreateCamlFilter to open that element and recurse into both children.
                    returnValue = logicalTypes;
                    return false;
            }
        }

        /// <summary>
        /// Method to maniulate the operator for the correct caml type
        /// </summary>
        /// <param name="filterObject"></param>
        /// <param name="isNot"></param>
        /// <returns></returns>
        private string GetCamlLogicalTypes(Filter filterObject, bool isNot)
        {
            // Unlisted types, Not included, give an empty name.
            switch (filterObject.GetType().Name.ToUpper(CultureInfo.InvariantCulture))
            {
                case "EQUALS":
                    if (isNot)
                        return "Neq";

                    return "Eq";
                case "STARTSWITH":
                    return "BeginsWith";
                case "ENDSWITH":
                    return "Contains";
                case "CONTAINS":
                    return "Contains";
                case "LESSTHAN":
                    if (isNot)
                        return "Geq";

                    return "Lt";
                case "GREATERTHAN":
                    if (isNot)
                        return "Leq";

                    return "Gt";
                case "ISNULL":
                    if (isNot)
                        return "IsNotNull";

                    return "IsNull";
                case "AND":
                    return "And";
                case "OR":
                    return "Or";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Method to construct unambiguous queries when nested filter are present
        /// </summary>
        /// <param name="filterObject"></param>
        /// <param name="isLeft"></param>
        /// <returns></returns>
        private Filter GetNextConditionalFilter(Filter filterObject, bool isLeft)
        {
            switch (filterObject.GetType().Name.ToUpper(CultureInfo.InvariantCulture))
            {
                case "AND":
                    var andfilterObject = (And)filterObject;
                    if (isLeft)
                        return andfilterObject.Left;
                    else
                        return andfilterObject.Right;
                case "OR":
                    var orfilterObject = (Or)filterObject;
                    if (isLeft)
                        return orfilterObject.Left;
                    else
                        return orfilterObject.Right;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Find the runtime type of the k2 field and return it as a string
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        private string DeterminePropertyTypeAsString(string propertyName)
        {
            // InputPropertyRuntimeFields must be non-null whenever a property is compared. The
            // first internal-name match wins, ignoring case.
            foreach (var rtfield in CAMLLogicalFilter.InputPropertyRuntimeFields)
            {
                if (rtfield.InternalName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                {
                    // A Number field whose Data is "Percentage" is reported as its own type, so it
                    // gets the percentage rule.
                    if (rtfield.TypeAsString.Equals("Number", StringComparison.OrdinalIgnoreCase) && rtfield.Data != null &&
                        rtfield.Data.Equals("Percentage", StringComparison.OrdinalIgnoreCase))
                    {
                        return "Percentage";
                    }
                    return rtfield.TypeAsString;
                }
            }

            // Huge catch here if this did not match
            if (_clientExecutionPlanContext != null && _clientExecutionPlanContext.PropertyExistsInPlanData("PropertyTypeAsStrings"))
            {
                foreach (var kvp in (Dictionary<string, string>)_clientExecutionPlanContext.PlanData.PropertyTypeAsStrings)
                {
                    if (propertyName.Equals(kvp.Key, StringComparison.OrdinalIgnoreCase))
                        return kvp.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// When the value object types are mismatched these can only be fixed by an expression rule so we need to know within the two filters the property and values 
        /// </summary>
        /// <param name="filterObjectLeft"></param>
        /// <param name="filterObjectRight"></param>
        /// <returns></returns>
        private ExpressionRulesInfo BuildExpresionRulesInfo(Filter filterObjectLeft, Filter filterObjectRight)
        {
            ExpressionRulesInfo expressionRulesInfo = null;

            // Basic check to see if we would ever need expression rules
            if (filterObjectLeft.GetType().Name.ToUpper(CultureInfo.InvariantCulture).Equals("PROPERTYEXPRESSION"))
            {
                var propertyExpression = filterObjectLeft as PropertyExpression;

                if (propertyExpression != null)
                {
                    var typeAsString = DeterminePropertyTypeAsString(propertyExpression.Name);

                    // An unknown property gives no rules, so the Value element's type falls back
                    // to the SmartObject property type.
                    if (typeAsString == null)
                        return null;

                    switch (typeAsString.ToLower())
                    {
                        case "percentage":
                            expressionRulesInfo = new ExpressionRulesInfo(true, false, false, typeAsString);
                            break;
                        case "boolean":
                            expressionRulesInfo = new ExpressionRulesInfo(false, true, false, typeAsString);
                            break;
                        case "user":
                        case "usermulti":
                        case "lookup":
                        case "lookupmulti":
                        case "taxononmy":
                        case "taxonomymulti":
                            // These types need a context from the two-argument constructor. By
                            // default the lookup ID is compared.
                            var planData = _clientExecutionPlanContext.PlanData;
                            expressionRulesInfo = new ExpressionRulesInfo(false, false, true, typeAsString);

                            if (_clientExecutionPlanContext.PropertyExistsInPlanData("LookupAlphaNumericFields"))
                            {
                                IEnumerable fields = planData.LookupAlphaNumericFields;
                                foreach (var field in fields)
                                {
                                    // It is impossible to sub query for a lookup id using caml so we just assume it can only be for alphanumeric ids which are in a list of known fields marked as lookups
                                    if (((string)field).Equals(propertyExpression.Name, StringComparison.OrdinalIgnoreCase))
                                    {
                                        expressionRulesInfo = new ExpressionRulesInfo(false, false, false, typeAsString);
                                        return expressionRulesInfo;
                                    }
                                }
                            }
                            return expressionRulesInfo;
                        default:
                            break;
                    }

                    // Other known types still get rules, so the Value element carries the field's
                    // type name instead of the one derived from the SmartObject property type.
                    expressionRulesInfo = new ExpressionRulesInfo(false, false, false, typeAsString);
                }
            }

            return expressionRulesInfo;
        }

        /// <summary>
        /// Convert SmartObject properties type to a CAML type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private string ConvertSoTypeToCAMLType(PropertyType type)
        {
            // Property types not listed here are sent as Text.
            switch (type)
            {
                case PropertyType.Text:
                    return "Text";
                case PropertyType.YesNo:
                    return "Boolean";
                case PropertyType.Number:
                case PropertyType.Decimal:
                case PropertyType.Autonumber:
                    return "Number";
                case PropertyType.DateTime:
                    return "DateTime";
                default:
                    return "Text";
            }
        }

        /// <summary>
        /// Converts the multitude of supported boolean values to the 1 or 0 that CAML expects
        /// </summary>
        /// <param name="booleanStringValue"></param>
        /// <returns></returns>
        static internal string ConvertK2BoolValueToSupportedCamlValue(string booleanStringValue)
        {
            // "1" and "0" must match exactly, while the words ignore case. Anything else returns
            // null.
            if (booleanStringValue.Equals("1") || booleanStringValue.Equals("Yes", StringComparison.OrdinalIgnoreCase) || booleanStringValue.Equals("True", StringComparison.OrdinalIgnoreCase))
            {
                return "1";
            }
            if (booleanStringValue.Equals("0") || booleanStringValue.Equals("No", StringComparison.OrdinalIgnoreCase) || booleanStringValue.Equals("False", StringComparison.OrdinalIgnoreCase))
            {
                return "0";
            }

            return null;
        }

        /// <summary>
        /// When dealing with certain types of field in sharepoint we need to tell the Value element what it type it is in order for the filter to work cosistently agains each item
        /// </summary>
        /// <param name="expressionRulesInfo"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private object ApplyExpressionRulesInfo(ExpressionRulesInfo expressionRulesInfo, object value)
        {
            if (value != null)
            {
                if (expressionRulesInfo.IsBooleanField)
                {
                    // Anything not recognised as true, including "no", "0" or any other text,
                    // becomes 0.
                    if (value.ToString().Equals("1") || value.ToString().Equals("true", StringComparison.OrdinalIgnoreCase) || value.ToString().Equals("yes", StringComparison.OrdinalIgnoreCase))
                        return 1;
                    return 0;
                }

                if (!string.IsNullOrEmpty(expressionRulesInfo.TypeAsString) && expressionRulesInfo.TypeAsString.ToUpper().Equals("FOLDER"))
                {
                    var svalue = value.ToString();
                    // Backslashes become slashes, one trailing slash is dropped, and a leading
                    // slash is ensured. "Sub\Child\" becomes "/Sub/Child", and "/" stays "/".
                    if (svalue.Contains("\\"))
                    {
                        svalue = svalue.Replace("\\", "/");
                    }
                    if (svalue.EndsWith("/"))
                    {
                        svalue = svalue.Substring(0, svalue.Length - 1);
                    }
                    if (!svalue.StartsWith("/"))
                    {
                        svalue = svalue.PadLeft(svalue.Length + 1, Convert.ToChar("/"));
                    }
                    return svalue;
                }
            }

            return value;

        }
    }


}
