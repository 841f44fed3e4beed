/*
 * Turns the SmartObject filter tree held in a CAMLLogicalFilter into a CAML Where fragment.
 * GetCamlQueryFilter starts at the root, and CreateCamlFilter recurses through it. For each node
 * it first asks GetCamlLogicalOperators to render a comparison or a Not; any other node is treated
 * as And or Or and wraps the CAML of its two children. Comparisons look up the left property's
 * list field type through BuildExpresionRulesInfo and DeterminePropertyTypeAsString, which read
 * the shared InputPropertyRuntimeFields, and GetCAMLExpression renders the FieldRef and Value
 * elements. A node CAML cannot express makes the whole result the literal string "NotSupported",
 * and node kinds are chosen by comparing upper-cased runtime type names.
 */
using System;
using System.Linq;
using System.Text;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using System.Globalization;
using System.Security;

namespace SourceCode.SharePoint.Client
{
	/// <summary>
	/// Class for building the SharePoint Caml Filter.
	/// </summary>
	public class CamlFilters
	{
        /// <summary>
        /// Gets or sets the CAML logical filter.
        /// </summary>
        /// <value>
        /// The CAML logical filter.
        /// </value>
        public CAMLLogicalFilter CAMLLogicalFilter { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CamlFilters"/> class.
        /// </summary>
        /// <param name="camlLogicalFilter">The CAML logical filter.</param>
        public CamlFilters( CAMLLogicalFilter camlLogicalFilter )
        {
            CAMLLogicalFilter = camlLogicalFilter;
        }

        /// <summary>
        /// Gets the camlQueryFilter for the CamlQueryFunctions.
        /// This is to satisfy the Caml Requirement that Logical Operators cannot be the root.
        /// </summary>
        /// <returns></returns>
        public string GetCamlQueryFilter()
        {
            // With no filter the result is an empty string, which buildQuery treats as having no
            // filter, unlike "NotSupported", which it also skips but which signals a rejected
            // filter.
            if ( CAMLLogicalFilter == null )
            {
                return String.Empty;
            }
            // Example: And(Equals(Title, "a"), GreaterThan(Age, 3)) yields "<And><Eq><FieldRef
            // Name="Title" /><Value …>a</Value></Eq><Gt>…</Gt></And>", with no Where element
            // around it.
            return CreateCamlFilter( CAMLLogicalFilter.LogicalFilter );
        }

        /// <summary>
        /// Recursive function that creates the CAML filter from the logicalFilter.
        /// </summary>
        /// <param name="filterObject">The filter object to use.</param>
        /// <returns></returns>
        private string CreateCamlFilter( Filter filterObject )
        {
            var camlFilter = new StringBuilder();

            string returnValue = null;
            // True means the node was fully rendered: a comparison, or a Not, including a Not that
            // yields "NotSupported". False means either a rejected comparison, carrying
            // "NotSupported", or an And, Or or unknown node, carrying its tag name.
            bool isProcessedByCalling = GetCamlLogicalOperators( filterObject, false, out returnValue );
            if ( isProcessedByCalling )
            {
                camlFilter.Append( returnValue );
                return camlFilter.ToString();
            }

            // If the query cannot be serialized to CAML, return NotSupported
            if ( returnValue.Equals( "NotSupported" ) )
            {
                return returnValue;
            }

            // For And and Or, returnValue is the tag name. An unknown node type gives an empty tag
            // and is turned away just below because it has no children.
            camlFilter.Append( String.Format( CultureInfo.InvariantCulture, "<{0}>", returnValue ) );
            Filter nextLeftConditionalFilter = GetNextConditionalFilter( filterObject, true );
            // Only And and Or have children, so every other node type that GetCamlLogicalOperators
            // did not handle ends here as "NotSupported".
            if ( nextLeftConditionalFilter == null )
            {
                return "NotSupported";
            }
            // A failure anywhere in a subtree is passed upward unchanged, so one unsupported
            // comparison discards the whole filter rather than dropping only its branch.
            string returnCamlFilter = CreateCamlFilter( nextLeftConditionalFilter );
            if ( returnCamlFilter.Equals( "NotSupported", StringComparison.OrdinalIgnoreCase ) )
            {
                return "NotSupported";
            }
            camlFilter.Append( returnCamlFilter );

            Filter nextRightConditionalFilter = GetNextConditionalFilter( filterObject, false );
            returnCamlFilter = CreateCamlFilter( nextRightConditionalFilter );
            if ( returnCamlFilter.Equals( "NotSupported", StringComparison.OrdinalIgnoreCase ) )
            {
                return "NotSupported";
            }
            camlFilter.Append( returnCamlFilter );
            // Nested And and Or nodes nest in the same way, so each CAML And or Or element keeps
            // exactly two children, e.g. Or(A, And(B, C)) becomes <Or>A<And>B C</And></Or>.
            camlFilter.Append( String.Format( CultureInfo.InvariantCulture, "</{0}>", returnValue ) );

            return camlFilter.ToString();
        }

        /// <summary>
        /// Gets the CAML expression.
        /// </summary>
        /// <param name="filterObject">The filter object.</param>
        /// <param name="expressionRulesInfo"></param>
        /// <returns></returns>
        private string GetCAMLExpression( Filter filterObject, ExpressionRulesInfo expressionRulesInfo = null )
        {
            string returnCAMLExpression = String.Empty;
            // Dispatch is on the simple runtime type name in upper case, so only those exact class
            // names match; any other expression type renders as an empty string.
            string test = filterObject.GetType().Name.ToUpper( CultureInfo.InvariantCulture );
            switch( test )
            {
                case "PROPERTYEXPRESSION":
                    var propertyExpression = ( PropertyExpression )filterObject;
                    // The LookupId attribute makes CAML compare a lookup field's item id instead
                    // of its display text. It is written only when rules info is passed and asks
                    // for it.
                    if( expressionRulesInfo != null && expressionRulesInfo.UseLookupIdClause )
                    {
                        returnCAMLExpression = String.Format( CultureInfo.InvariantCulture, "<FieldRef Name=\"{0}\" LookupId=\"TRUE\" />", EscapeXml( propertyExpression.Name ) );
                    }
                    else
                    {
                        returnCAMLExpression = String.Format( CultureInfo.InvariantCulture, "<FieldRef Name=\"{0}\" />", EscapeXml( propertyExpression.Name ) );
                    }
                    break;

                case "VALUEEXPRESSION":
                    var valueExpression = ( ValueExpression )filterObject;
                    var valueType = ConvertSoTypeToCAMLType( valueExpression.Type );

                    // With rules info, Value Type comes from the list field's own type (e.g.
                    // Percentage or Boolean) rather than from the SmartObject type mapping
                    // computed above.
                    if ( expressionRulesInfo != null )
                    {
                        // The converted value is written back into the caller's ValueExpression,
                        // so rendering changes the filter tree. For a Boolean field, "true"
                        // becomes 1 and is emitted as "1".
                        valueExpression.Value = ApplyExpressionRulesInfo( expressionRulesInfo, valueExpression.Value );
                        returnCAMLExpression = String.Format( CultureInfo.InvariantCulture, "<Value Type=\"{0}\">{1}</Value>", expressionRulesInfo.TypeAsString, EscapeXml( valueExpression.Value ) );
                    }
                    else
                    {
                        returnCAMLExpression = String.Format( CultureInfo.InvariantCulture, "<Value Type=\"{0}\">{1}</Value>", valueType, EscapeXml( valueExpression.Value ) );
                    }
                    break;
            }
            return returnCAMLExpression;
        }

        private static string EscapeXml( object value )
        {
            // SecurityElement.Escape replaces <, >, &, " and ' with entities, so names and values
            // stay inside their attribute or element. A null value stays null, and String.Format
            // then inserts nothing.
            return value == null ? null : SecurityElement.Escape( Convert.ToString( value, CultureInfo.InvariantCulture ) );
        }

        /// <summary>
        /// Determines Camel Logical Operators.
        /// </summary>
        /// <param name="filterObject">The filter object.</param>
        /// <param name="isNot">if set to <c>true</c> [is not].</param>
        /// <param name="returnValue">The return value.</param>
        /// <returns></returns>
        private bool GetCamlLogicalOperators( Filter filterObject, bool isNot, out string returnValue )
        {
            var camlFilter = new StringBuilder();
            // The tag is computed before the switch so each case can wrap its content; when isNot
            // is true it is already the negated operator.
            var camlStartTag = GetCamlLogicalTypes(filterObject, isNot);
            var soQueryLitOp = filterObject.GetType().Name.ToUpper(CultureInfo.InvariantCulture);
            switch (soQueryLitOp)
            {
                case "EQUALS":
                    var equalsFilter = (Equals)filterObject;
                    // Rules come from the left property only and are also passed for the
                    // right-hand value, so the value is typed and converted according to the list
                    // field that the property names.
                    var leftExpresionRulesInfo = BuildExpresionRulesInfo(equalsFilter.Left);
                    // A comparison between two properties is rejected, and so are properties that
                    // NotValidCamlProperty refuses.
                    if ((equalsFilter.Left.GetType().Name.Equals("PropertyExpression", StringComparison.OrdinalIgnoreCase) && equalsFilter.Right.GetType().Name.Equals("PropertyExpression", StringComparison.OrdinalIgnoreCase))
                      || NotValidCamlProperty(equalsFilter.Left as PropertyExpression, leftExpresionRulesInfo))
                    {
                        returnValue = "NotSupported";
                        return false;
                    }
                    camlFilter.Append(String.Format(CultureInfo.InvariantCulture, "<{0}>", camlStartTag));
                    camlFilter.Append(GetCAMLExpression(equalsFilter.Left, leftExpresionRulesInfo));
                    // Example: for a Boolean list field, Equals(Done, "true") renders
                    // <Eq><FieldRef Name="Done" /><Value Type="Boolean">1</Value></Eq>.
                    camlFilter.Append(GetCAMLExpression(equalsFilter.Right, leftExpresionRulesInfo));
                    camlFilter.Append(String.Format(CultureInfo.InvariantCulture, "</{0}>", camlStartTag));
                    returnValue = camlFilter.ToString();
                    return true;

                case "STARTSWITH":
                    // A negated BeginsWith returns "NotSupported" with true. CreateCamlFilter then
                    // appends and returns that string unchanged, so the result is still the
                    // rejection marker.
                    if (isNot)
                    {
                        returnValue = "NotSupported";
                        return true;
                    }
                    var startsWithFilter = (StartsWith)filterObject;
                    var startsWithExpressionRulesInfo = BuildExpresionRulesInfo(startsWithFilter.Left);
                    if ((startsWithFilter.Left.GetType().Name.Equals("PropertyExpression", StringComparison.OrdinalIgnoreCase) && startsWithFilter.Right.GetType().Name.Equals("PropertyExpression", StringComparison.OrdinalIgnoreCase))
                        || NotValidCamlProperty(startsWithFilter.Left as PropertyExpression, startsWithExpressionRulesInfo))
                    {
                        returnValue = "NotSupported";
                        return false;
                    }
                    camlFilter.Append(String.Format(CultureInfo.InvariantCulture, "<{0}>", camlStartTag));
                    // The property side is rendered without rules, so BeginsWith never adds a
                    // LookupId attribute.
                    camlFilter.Append(GetCAMLExpression(startsWithFilter.Left, null));
                    // Retyping a Number value to Text changes the caller's ValueExpression. It
                    // matters only when no list metadata was found, because otherwise Value Type
                    // comes from the rules info.
                    if (startsWithFilter.Right is ValueExpression && ((ValueExpression) startsWithFilter.Right).Type == PropertyType.Number)
                    {
                        //Convert to Text
                        ((ValueExpression)startsWithFilter.Right).Type = PropertyType.Text;
                    }
                    camlFilter.Append(GetCAMLExpression(startsWithFilter.Right, startsWithExpressionRulesInfo));
                    camlFilter.Append(String.Format(CultureInfo.InvariantCulture, "</{0}>", camlStartTag));
                    returnValue = camlFilter.ToString();
                    return true;

                case "ENDSWITH":
                   if (isNot)
                    {
                        returnValue = "NotSupported";
                        return true;
                    }
                    var endsWithFilter = (EndsWith)filterObject;
                    var endsExpressionRulesInfo = BuildExpresionRulesInfo(endsWithFilter.Left);
                    if (isNot || ((endsWithFilter.Left.GetType().Name.Equals("PropertyExpression", StringComparison.OrdinalIgnoreCase) && endsWithFilter.Right.GetType().Name.Equals("PropertyExpression", StringComparison.OrdinalIgnoreCase))
                        || NotValidCamlProperty(endsWithFilter.Left as PropertyExpression, endsExpressionRulesInfo)))
                    {
                        returnValue = "NotSupported";
                        return false;
                    }

                    // The ends-with test is written as a CAML Contains element, so it matches the
                    // value anywhere in the field, not only at its end. The temporary Contains
                    // filter is disposed once the string is built.
                    using (var contains = new Contains(endsWithFilter.Left, endsWithFilter.Right))
                    {
                        camlFilter.Append(String.Format(CultureInfo.InvariantCulture, "<{0}>", camlStartTag));
                        // Both sides are rendered without rules info, so here the Value Type comes
                        // only from the SmartObject type mapping, and no Boolean or LookupMulti
                        // conversion happens.
                        camlFilter.Append(GetCAMLExpression(contains.Left));
                        if (contains.Right is ValueExpression && ((ValueExpression) contains.Right).Type == PropertyType.Number)
                        {
                            //Convert to Text
                            ((ValueExpression) contains.Right).Type = PropertyType.Text;
                        }
                        camlFilter.Append(GetCAMLExpression(contains.Right));
                        camlFilter.Append(String.Format(CultureInfo.InvariantCulture, "</{0}>", camlStartTag));
                        returnValue = camlFilter.ToString();
                        return true;
                    }

                case "CONTAINS":
                    if (isNot)
                    {
                        returnValue = "NotSupported";
                        return true;
                    }
                    var containsFilter = ( Contains )filterObject;
                    var containsExpressionRulesInfo = BuildExpresionRulesInfo(containsFilter.Left);
                    if ( ( containsFilter.Left.GetType().Name.Equals( "PropertyExpression", StringComparison.OrdinalIgnoreCase ) && containsFilter.Right.GetType().Name.Equals( "PropertyExpression", StringComparison.OrdinalIgnoreCase ) )
                        || NotValidCamlProperty(containsFilter.Left as PropertyExpression, containsExpressionRulesInfo))
                    {
                        returnValue = "NotSupported";
                        return false;
                    }
                    camlFilter.Append( String.Format( CultureInfo.InvariantCulture, "<{0}>", camlStartTag ) );
                    // Only the value side gets rules info, so Boolean and LookupMulti conversions
                    // apply to it while the FieldRef never gets LookupId.
                    camlFilter.Append( GetCAMLExpression( containsFilter.Left ) );
                    if ( containsFilter.Right is ValueExpression && ( ( ValueExpression )containsFilter.Right ).Type == PropertyType.Number )
                    {
                        //Convert to Text
                        ((ValueExpression)containsFilter.Right).Type = PropertyType.Text;
                    }
                    camlFilter.Append( GetCAMLExpression( containsFilter.Right, containsExpressionRulesInfo ));
                    camlFilter.Append( String.Format( CultureInfo.InvariantCulture, "</{0}>", camlStartTag ) );
                    returnValue = camlFilter.ToString();
                    return true;

                case "LESSTHAN":
                    // LessThan and GreaterThan follow the Equals pattern, except that the left
                    // FieldRef is rendered without rules, so range comparisons never use lookup
                    // ids.
                    var lessThanFilter = (LessThan)filterObject;
                    var lessThanExpressionInfo = BuildExpresionRulesInfo(lessThanFilter.Left);
                    if ((lessThanFilter.Left.GetType().Name.Equals("PropertyExpression", StringComparison.OrdinalIgnoreCase) && lessThanFilter.Right.GetType().Name.Equals("PropertyExpression", StringComparison.OrdinalIgnoreCase))
                        || NotValidCamlProperty(lessThanFilter.Left as PropertyExpression, lessThanExpressionInfo))
                    {
                        returnValue = "NotSupported";
                        return false;
                    }
                    camlFilter.Append( String.Format( CultureInfo.InvariantCulture, "<{0}>", camlStartTag ) );
                    camlFilter.Append( GetCAMLExpression( lessThanFilter.Left ) );
                    camlFilter.Append( GetCAMLExpression( lessThanFilter.Right, lessThanExpressionInfo) );
                    camlFilter.Append( String.Format( CultureInfo.InvariantCulture, "</{0}>", camlStartTag ) );
                    returnValue = camlFilter.ToString();
                    return true;

                case "GREATERTHAN":
                    var greaterThanFilter = (GreaterThan)filterObject;
                    var greaterThanExpressionInfo = BuildExpresionRulesInfo(greaterThanFilter.Left);
                    if ((greaterThanFilter.Left.GetType().Name.Equals("PropertyExpression", StringComparison.OrdinalIgnoreCase) && greaterThanFilter.Right.GetType().Name.Equals("PropertyExpression", StringComparison.OrdinalIgnoreCase))
                        || NotValidCamlProperty(greaterThanFilter.Left as PropertyExpression, greaterThanExpressionInfo))
                    {
                        returnValue = "NotSupported";
                        return false;
                    }
                    camlFilter.Append( String.Format( CultureInfo.InvariantCulture, "<{0}>", camlStartTag ) );
                    camlFilter.Append( GetCAMLExpression( greaterThanFilter.Left ) );
                    camlFilter.Append( GetCAMLExpression( greaterThanFilter.Right, greaterThanExpressionInfo ) );
                    camlFilter.Append( String.Format( CultureInfo.InvariantCulture, "</{0}>", camlStartTag ) );
                    returnValue = camlFilter.ToString();
                    return true;

                case "ISNULL":
                    var isNullFilter = (IsNull)filterObject;
                    // DateTime properties are refused for null tests. The check uses the
                    // expression's own SmartObject type, not list metadata, and no rules info is
                    // built, so User fields are not refused here.
                    if (isNullFilter.PropertyExp.Type == PropertyType.DateTime || NotValidCamlProperty(isNullFilter.PropertyExp))
                    {
                        returnValue = "NotSupported";
                        return false;
                    }
                    camlFilter.Append( String.Format( CultureInfo.InvariantCulture, "<{0}>", camlStartTag ) );
                    // IsNull and IsNotNull hold only a FieldRef, with no Value element.
                    camlFilter.Append( GetCAMLExpression( isNullFilter.PropertyExp ) );
                    camlFilter.Append( String.Format( CultureInfo.InvariantCulture, "</{0}>", camlStartTag ) );
                    returnValue = camlFilter.ToString();
                    return true;

                case "NOT":
                    var notFilter = (Not)filterObject;
                    // A Not is handled by recursing with isNot set, which flips the operator (Eq
                    // to Neq, Lt to Geq); a negated And or Or is returned as "NotSupported".
                    if (!GetCamlLogicalOperators(notFilter.Predicate, true, out returnValue))
                        returnValue = "NotSupported";
                    // Returning true makes CreateCamlFilter emit returnValue directly, whether it
                    // holds the negated CAML or "NotSupported".
                    return true;

                default:
                    // For And and Or this hands the tag name back to CreateCamlFilter to wrap the
                    // children; for any other type it is empty.
                    returnValue = camlStartTag;
                    return false;
            }
        }
        /// <summary>
        /// Gets the type of the caml logical.
        /// </summary>
        /// <param name="filterObject">The filter object to interpret.</param>
        /// <param name="isNot">if set to <c>true</c> [is not].</param>
        /// <returns></returns>
        private string GetCamlLogicalTypes(Filter filterObject, bool isNot)
        {
            string camlType = filterObject.GetType().Name.ToUpper(CultureInfo.InvariantCulture);

            switch (camlType)
            {
                case "EQUALS":
                    if(isNot)
                    {
                        return "Neq";    
                    }
                    return "Eq";
                //Look for native functions of following
                case "STARTSWITH":
                    return "BeginsWith";
                // Ends-with also maps to Contains. The positive tag is returned even when isNot is
                // true, because the Contains, BeginsWith and ends-with cases reject negation
                // before using it.
                case "ENDSWITH":
                    return "Contains";
                case "CONTAINS":
                    return "Contains";
                // A negated comparison keeps the bound: not less-than becomes Geq.
                case "LESSTHAN":
                    if (isNot)
                    {
                        return "Geq";
                    }
                    return "Lt";
                case "GREATERTHAN":
                    if (isNot)
                    {
                        return "Leq";
                    }
                    return "Gt";
                case "ISNULL":
                    if (isNot)
                    {
                        return "IsNotNull";
                    }
                    return "IsNull";

                // And and Or ignore isNot; a negated And or Or is turned away by the NOT case
                // instead, where this type falls to the default branch.
                case "AND":
                    return "And"; //Native
                case "OR":
                    return "Or"; //Native
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Gets the next conditional filter.
        /// </summary>
        /// <param name="filterObject">The filter object.</param>
        /// <param name="isLeft">if set to <c>true</c> [is left].</param>
        /// <returns></returns>
        private Filter GetNextConditionalFilter( Filter filterObject, bool isLeft )
        {
            // Returns the requested child of an And or Or; any other node gives null, which
            // CreateCamlFilter turns into "NotSupported".
            switch( filterObject.GetType().Name.ToUpper( CultureInfo.InvariantCulture ) )
            {
                case "AND":
                    var andObject = ( And )filterObject;
                    if( isLeft )
                    {
                        return andObject.Left;
                    }
                    return andObject.Right;

                case "OR":
                    var orObject = ( Or )filterObject;
                    if( isLeft )
                    {
                        return orObject.Left;
                    }
                    return orObject.Right;
            }
            return null;

        }
        /// <summary>
        /// Determines (not guaranteed) the field's type based on list metadata.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        private string DeterminePropertyTypeAsString( string propertyName )
        {
            // The first field whose InternalName matches case-insensitively wins. A property with
            // no matching list field gives null, and then no rules are built.
            foreach ( var field in CAMLLogicalFilter.InputPropertyRuntimeFields )
            {
                if ( field.InternalName.Equals( propertyName, StringComparison.OrdinalIgnoreCase ) )
                {
                    // A Number field whose Data is "Percentage" is reported under that name, so
                    // BuildExpresionRulesInfo sets the percentage flag and the Value Type becomes
                    // Percentage.
                    if ( ( field.TypeAsString.Equals( "Number", StringComparison.OrdinalIgnoreCase ) ) &&
                        ( ( field.Data != null ) && ( field.Data.Equals( "Percentage", StringComparison.OrdinalIgnoreCase ) ) ) )
                    {
                        return "Percentage";
                    }
                    return field.TypeAsString;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds rules that are used in the CAML expression
        /// </summary>
        /// <param name="filterObjectLeft">The filter object left.</param>
        /// <returns>ExpresionRulesInfo.</returns>
        private ExpressionRulesInfo BuildExpresionRulesInfo(Filter filterObjectLeft)
        {
            ExpressionRulesInfo expressionRulesInfo = null;
            // Only a property on the left side yields rules. A value on the left, or a property
            // unknown to the list metadata, gives null, and callers fall back to the SmartObject
            // type mapping.
            if (filterObjectLeft.GetType().Name.ToUpper(CultureInfo.InvariantCulture).Equals("PROPERTYEXPRESSION"))
            {
                var filterObjectLeftWithType = filterObjectLeft as PropertyExpression;
                if (filterObjectLeftWithType != null)
                {
                    string typeAsString = DeterminePropertyTypeAsString(filterObjectLeftWithType.Name);
                    if (typeAsString == null)
                    {
                        return null;
                    }
                    // Percentage sets the first constructor flag and Boolean the second. Every
                    // other type keeps all three flags false but still carries its type name for
                    // Value Type and for the User and LookupMulti checks.
                    switch (typeAsString.ToLower())
                    {
                        case "percentage":
                            expressionRulesInfo = new ExpressionRulesInfo(true, false, false, typeAsString);
                            break;
                        case "boolean":
                            expressionRulesInfo = new ExpressionRulesInfo(false, true, false, typeAsString);
                            break;
                        default:
                            expressionRulesInfo = new ExpressionRulesInfo(false, false, false, typeAsString);
                            break;
                    }

                }
            }
            return expressionRulesInfo;
        }

        /// <summary>
        /// Converts the type of the so to camel.
        /// </summary>
        /// <param name="type">The type to convert.</param>
        /// <returns></returns>
        private string ConvertSoTypeToCAMLType(PropertyType type)
        {
            // YesNo maps to Boolean, the three numeric kinds map to Number, and every unlisted
            // type falls back to Text.
            switch (type)
            {
                case PropertyType.Text:
                    return "Text";
                case PropertyType.YesNo:
                    return "Boolean";
                case PropertyType.Number:
                case PropertyType.Decimal:
                case PropertyType.Double:
                    return "Number";
                case PropertyType.DateTime:
                    return "DateTime";
                default:
                    return "Text";
            }
        }

        private object ApplyExpressionRulesInfo(ExpressionRulesInfo expressionRulesInfo, object value)
        {
            // A null value passes through untouched, and EscapeXml then renders it as nothing
            // inside the Value element.
            if (value != null)
            {
                if (expressionRulesInfo.IsBooleanField)
                {
                    // For a Boolean field, "1", "true" in any case, or exactly lowercase "yes"
                    // give 1. Every other value, including "false", "no" and "Yes", gives 0.
                    if (value.ToString().Equals("1") || value.ToString().Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("yes"))
                    {
                        return 1;
                    }
                    return 0;
                    //Yes/No values are stored as 1/0 in SharePoint.
                }
                // For a LookupMulti field only the text before the first semicolon is kept, e.g.
                // "12;#Open" becomes "12". A value with no semicolon is returned unchanged.
                if ((expressionRulesInfo.TypeAsString == "LookupMulti") && (value.ToString().Contains(";")))
                {
                    return value.ToString().Substring(0, value.ToString().IndexOf(";"));
                    //SharePoint only wants the first part of the value, 7;#Approved is not a vaild value for SharePoint
                }
            }
            return value;
        }

        /// <summary>
        /// Checks for valid CAML property.
        /// </summary>
        /// <param name="propertyExpression">The property expression.</param>
        /// <param name="expressionRulesInfo">The expression rules info.</param>
        /// <returns>System.Boolean.</returns>
        private bool NotValidCamlProperty(PropertyExpression propertyExpression, ExpressionRulesInfo expressionRulesInfo = null)
        {
            // Because && binds before ||, this reads as (name check) or (User type). The name test
            // applies only to a non-null expression, while any User-typed rules info is refused
            // even when the expression is null.
            if (propertyExpression != null && propertyExpression.Name.Contains("K2_ServiceDefined") || (expressionRulesInfo != null && expressionRulesInfo.TypeAsString == "User"))
            {
                return true;
            }
            return false;
        }
    }
}
