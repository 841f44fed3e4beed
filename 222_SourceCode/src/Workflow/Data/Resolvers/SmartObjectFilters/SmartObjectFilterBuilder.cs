/*
 * Turns filter XML into a Filter tree from the client Filters namespace. BuildFilter reads the
 * Items children in their written (infix) order as FilterOperator and FilterValue items, resolving
 * operands through the ResolverManager when one was supplied; each item's Level marks its bracket
 * depth. GetPairs wraps the items with their levels, and OrderPairs rewrites them into postfix
 * order, treating level changes as brackets and FilterOp enum order as precedence.
 * ConvertPairsToItems unwraps the pairs, and GetFilter evaluates the postfix list with a stack,
 * turning values into comparisons via GetLogicalFilter and joining them with And or Or.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using SourceCode.Framework.Data;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using System.Collections;
using System.Xml.Serialization;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;

namespace SourceCode.Workflow.Data.Resolvers.SmartObjectFilters
{
    public class SmartObjectFilterBuilder
    {
        /// <summary>
        /// May be null; in that case operand text is used as written instead of being resolved.
        /// </summary>
        private ResolverManager _resolver;

        public SmartObjectFilterBuilder(ResolverManager resolver)
        {
            _resolver = resolver;
        }

        /// <summary>
        /// Expects a root element whose Filter child holds an Items element. It returns null when
        /// there is no Filter child or when Items is empty. Malformed XML, a missing Items element
        /// or an unknown enum name throws instead.
        /// </summary>
        public Filter BuildFilter(string xmlData)
        {
            XElement X_Root = XElement.Parse(xmlData);
            XElement X_Filter = null;

            try
            {
                // First throws when there is no Filter child; the catch turns that case, and any
                // other failure here, into a null result.
                X_Filter = X_Root.Elements().First(x => x.Name == "Filter");
            }
            catch
            {
                return null;
            }

            XElement X_Items = X_Filter.Elements().First(x => x.Name == "Items");
            if (X_Items.Elements().Count() == 0)
                return null;
            
            List<FilterItem> filterItems = new List<FilterItem>();

            foreach (XElement X_Item in X_Items.Elements())
            {
                // Children named other than Op or Value are ignored. Enum.Parse matches the
                // Operator text against FilterOp names, and the Level text must be an integer.
                if (X_Item.Name == "Op")
                {
                    XElement X_Operator = X_Item.Elements().First(x => x.Name == "Operator");
                    FilterOperator filterOperator = new FilterOperator((FilterOp)Enum.Parse(typeof(FilterOp), X_Operator.Value));
                    XElement X_OperatorLevel = X_Item.Elements().First(x => x.Name == "Level");
                    filterOperator.Level = Convert.ToInt32(X_OperatorLevel.Value);
                    
                    filterItems.Add(filterOperator);
                }
                else if (X_Item.Name == "Value")
                {
                    FilterValue filterValue = new FilterValue();

                    // The Left text holds escaped markup. After the literal Field tags are
                    // removed, what remains must parse as a single XML element, and that element's
                    // text is the key handed to the resolver.
                    string data = X_Item.Elements().First(x => x.Name == "Left").Value;
                    data = data.Replace("<Field>", "");
                    data = data.Replace("</Field>", "");

                    if (_resolver != null)
                    {
                        XElement X_Data = XElement.Parse(data);
                        filterValue.Left = _resolver.GetValue(X_Data.Value);
                    }
                    else
                    {
                        filterValue.Left = data;
                    }

                    // Array results go through the flattening helper unless the raw operand text
                    // is reported as a list, so list operands keep their array form.
                    if (!FunctionFieldPartResolver.IsList(data) && filterValue.Left.GetType().IsArray)
                    {
                        filterValue.Left = K2FieldResolver.FlattenIfList(filterValue.Left);
                    }

                    filterValue.Operation = (FilterOperation)Enum.Parse(typeof(FilterOperation), X_Item.Elements().First(x => x.Name == "Operation").Value);
                    data = X_Item.Elements().First(x => x.Name == "Right").Value;
                    data = data.Replace("<Field>", "");
                    data = data.Replace("</Field>", "");

                    // An empty Right operand is not resolved at all and becomes an empty string;
                    // operations such as IsNull rely on this.
                    if (!string.IsNullOrEmpty(data))
                    {
                        if (_resolver != null)
                        {
                            XElement X_RightData = XElement.Parse(data);
                            filterValue.Right = _resolver.GetValue(X_RightData.Value);
                        }
                        else
                        {
                            filterValue.Right = data;
                        }

                        if (!FunctionFieldPartResolver.IsList(data) && filterValue.Right.GetType().IsArray)
                        {
                            filterValue.Right = K2FieldResolver.FlattenIfList(filterValue.Right);
                        }
                    }
                    else
                        filterValue.Right = string.Empty;
                    XElement X_ValueLevel = X_Item.Elements().First(x => x.Name == "Level");
                    filterValue.Level = Convert.ToInt32(X_ValueLevel.Value);
                    filterItems.Add(filterValue);
                }
            }

            // Pairing, reordering and unpairing convert the infix items into postfix order for the
            // stack evaluation in GetFilter.
            List<FilterPair> pairs = GetPairs(filterItems);
            pairs = OrderPairs(pairs);
            filterItems = ConvertPairsToItems(pairs);

            return GetFilter(filterItems);
        }

        /// <summary>
        /// Maps a CLR type to the filter property type. Int32 and Int64 both map to Number, and any
        /// type not listed here, such as double, falls back to String.
        /// </summary>
        private PropertyType GetPropertyType(Type type)
        {
            if (type == typeof(string))
            {
                return PropertyType.String;
            }
            else if (type == typeof(Guid))
            {
                return PropertyType.Guid;
            }
            else if (type == typeof(Int32) || type == typeof(Int64))
            {
                return PropertyType.Number;
            }
            else if (type == typeof(Decimal))
            {
                return PropertyType.Decimal;
            }
            else if (type == typeof(DateTime))
            {
                return PropertyType.DateTime;
            }
            else if (type == typeof(TimeSpan))
            {
                return PropertyType.TimeSpan;
            }
            else if (type == typeof(Boolean))
            {
                return PropertyType.YesNo;
            }
            else if (type == typeof(Byte[]))
            {
                return PropertyType.Binary;
            }
            return PropertyType.String;
        }

        /// <summary>
        /// Builds one comparison from a FilterValue. A PropertyValue operand becomes a
        /// PropertyExpression, and any other operand becomes a ValueExpression. The result is null
        /// for IsNull and NotIsNull when the left side is not a property, and for any operation the
        /// switch does not list.
        /// </summary>
        private LogicalFilter GetLogicalFilter(FilterValue filter)
        {
            /* 
             * Two expression types, identified via their PropertyType.
             * Value: Enables you to create an expression that contains a Microsoft .NET Framework data type, containing a value.
             * Property: Enables you to specify a property of an SmartObject method.
             */
            
            LogicalFilter logicalFilter = null;

            Filter leftExpression=null, rightExpression=null;;

            if (filter.Left is PropertyValue)
            {
                PropertyValue rval = (PropertyValue)filter.Left;
                leftExpression = new PropertyExpression(rval.Name, rval.Type);
            }
            else
            {
                // A string that DateTime.Parse accepts is sent as a DateTime value; the exception
                // from any other string is swallowed, and the value then keeps the type chosen by
                // GetPropertyType.
                object rval = (object)filter.Left;
                if (rval.GetType() == typeof(string))
                {
                    try
                    {
                        DateTime dateVal;
                        dateVal = DateTime.Parse(rval.ToString());
                        leftExpression = new ValueExpression(dateVal, PropertyType.DateTime);
                    }
                    catch
                    {
                      
                    }
                }
                if (leftExpression == null)
                {
                    leftExpression = new ValueExpression(rval, GetPropertyType(rval.GetType()));
                }
            }

            if (filter.Right is PropertyValue)
            {

                PropertyValue rval = (PropertyValue)filter.Right;
                rightExpression = new PropertyExpression(rval.Name, rval.Type);
            }
            else
            {
                object rval = (object)filter.Right;
                if (rval.GetType() == typeof(string))
                {
                    try
                    {
                        DateTime dateVal;
                        dateVal = DateTime.Parse(rval.ToString());
                        rightExpression = new ValueExpression(dateVal, PropertyType.DateTime);
                    }
                    catch
                    {

                    }
                }
                if (rightExpression == null)
                {
                    rightExpression = new ValueExpression(rval, GetPropertyType(rval.GetType()));
                }
            }

            switch (filter.Operation)
            {
                case FilterOperation.Equals:
                    logicalFilter = new Equals(leftExpression, rightExpression);
                    break;
                case FilterOperation.NotEquals:
                    logicalFilter = new Not(new Equals(leftExpression, rightExpression));
                    break;
                case FilterOperation.GreaterThan:
                    logicalFilter = new GreaterThan(leftExpression, rightExpression);
                    break;
                case FilterOperation.LessThan:
                    logicalFilter = new LessThan(leftExpression, rightExpression);
                    break;
                case FilterOperation.StartsWith:
                    logicalFilter = new StartsWith(leftExpression, rightExpression);
                    break;
                case FilterOperation.EndsWith:
                    logicalFilter = new EndsWith(leftExpression, rightExpression);
                    break;
                case FilterOperation.Contains:
                    logicalFilter = new Contains(leftExpression, rightExpression);
                    break;
                case FilterOperation.IsNull:
                    if( leftExpression is PropertyExpression )
                        logicalFilter = new IsNull((PropertyExpression)leftExpression);
                    break;
                case FilterOperation.NotIsNull:
                    if( leftExpression is PropertyExpression )
                        logicalFilter = new Not(new IsNull((PropertyExpression)leftExpression));
                    break;
            }

            return logicalFilter;

        }
        
        /// <summary>
        /// A single item yields its comparison, or null if that item is an operator. Longer lists
        /// are treated as postfix. For [A,B,And,C,Or], A and B are pushed, And pops B then A, C is
        /// pushed, and Or pops C then the And filter, giving the final filter.
        /// </summary>
        private Filter GetFilter(List<FilterItem> elements)
        {
            if (elements.Count == 1 )
            {
                if (elements[0] is FilterValue)
                {
                    FilterValue expValue = (FilterValue)elements[0];
                    return GetLogicalFilter(expValue);
                }
            }
            else
            {
                Stack<object> stack = new Stack<object>();
                foreach (FilterItem item in elements)
                {
                    if( !(item is FilterOperator))
                    {
                        stack.Push(item);
                    }
                    else
                    {
                        // The first pop returns the operand pushed last. Raw values are converted
                        // with GetLogicalFilter, while filters built earlier are reused as they
                        // are; both are passed to And or Or in pop order.
                        object operand1 = stack.Pop();
                        object operand2 = stack.Pop();
                        Filter left=null, right=null;

                        if (operand1 is FilterValue)
                        {
                            FilterValue value = (FilterValue)operand1;
                            left = GetLogicalFilter(value);
                        }
                        else if (operand1 is Filter)
                        {
                            left = (Filter)operand1;
                        }

                        if (operand2 is FilterValue)
                        {
                            FilterValue value = (FilterValue)operand2;
                            right = GetLogicalFilter(value);
                        }
                        else if (operand2 is Filter)
                        {
                            right = (Filter)operand2;
                        }
                        
                        FilterOperator filterOperator = (FilterOperator)item;

                        if (filterOperator.Operator == FilterOp.And)
                        {
                            And andFilter = new And(left as LogicalFilter,right as LogicalFilter);
                            stack.Push(andFilter);
                        }
                        else if ( filterOperator.Operator == FilterOp.Or)
                        {
                            Or orFilter = new Or(left as LogicalFilter, right as LogicalFilter);
                            stack.Push(orFilter);
                        }
                    }
                    
                }

                // The last filter left on the stack is the root of the whole expression.
                return stack.Pop() as Filter;
            }
            return null;
        }

        /// <summary>
        /// Copies each operator and value with its own Level, so OrderPairs can read the depth the
        /// same way for both item kinds.
        /// </summary>
        private List<FilterPair> GetPairs(List<FilterItem> items)
        {
            List<FilterPair> pairs = new List<FilterPair>();
            foreach (FilterItem item in items)
            {
                if (item is FilterOperator)
                {
                    FilterOperator op = (FilterOperator)item;
                    FilterPair jp = new FilterPair((FilterItem)op, op.Level);
                    pairs.Add(jp);
                }
                else if (item is FilterValue)
                {
                    FilterValue val = (FilterValue)item;
                    FilterPair jp = new FilterPair((FilterItem)val, val.Level);
                    pairs.Add(jp);
                }
            }
            return pairs;
        }

        /// <summary>
        /// A shunting-yard pass that uses "(" strings on the stack as bracket markers. For example,
        /// (A And B) Or C, with levels 1,1,1,0,0, goes as follows. A opens one bracket. At Or the
        /// level drops by 1, so And is popped and its marker is removed. At the end Or is flushed,
        /// giving A B And C Or.
        /// </summary>
        private List<FilterPair> OrderPairs(List<FilterPair> infix)
        {
            List<FilterPair> postfix = new List<FilterPair>();
            Stack<object> stack = new Stack<object>();
            FilterPair lastItem = null;

            //We need to iterate over one additional item to pop the remaining operators in to postfix
            var expressions = new FilterPair[infix.Count + 1];
            infix.CopyTo(expressions, 0);

            // This sentinel, whose Exp is null, is always the last element, so the loop always
            // ends at the return that flushes the stack.
            expressions[expressions.Length - 1] = new FilterPair(null, 0);
            
            foreach (FilterPair pair in expressions)
            {
                if ((pair.Exp is FilterOperator ) == false)
                {
                    //Check if it is the last item
                    if (pair.Exp == null)
                    {
                        while (stack.Count > 0)
                        {
                            object item = stack.Pop();
                            if (item is FilterPair)
                            {
                                postfix.Add(item as FilterPair);
                            }
                        }
                        // Any bracket markers still on the stack are discarded; only the remaining
                        // operators are appended.
                        return postfix;
                    }
                    else
                    {

                        //Determine if we need to add in some opertors
                        int open = 0;
                        if (lastItem != null)
                        {
                            // A rise in level since the previous item opens that many brackets.
                            // For the first item, its whole level counts as open brackets.
                            open = pair.Level - lastItem.Level;
                        }
                        else
                        {
                            open = pair.Level;
                        }

                        //Add in the operators we need
                        for (int i = 0; i < open; i++)
                        {
                            stack.Push("(");
                        }

                        postfix.Add(pair);
                    }
                }
                else if (pair.Exp is FilterOperator)
                {
                    int close = 0;
                    if (lastItem != null)
                    {
                        // A fall in level since the previous operand closes that many brackets.
                        // Each close pops operators into the output until one "(" marker is popped
                        // and dropped.
                        close = (lastItem.Level - pair.Level);
                    }
                    else
                    {
                        close = pair.Level;
                    }

                    for (int i = 0; i < close; i++)
                    {
                        while (stack.Count > 0)
                        {
                            object p = stack.Pop();
                            if (p is FilterPair)
                            {
                                postfix.Add(p as FilterPair);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }

                    try
                    {


                        // Stops at a bracket marker. Otherwise it keeps moving stacked operators
                        // to the output while the incoming operator compares greater in FilterOp
                        // enum order; any exception during this check is swallowed.
                        while (stack.Count != 0 && (stack.Peek() is string) == false && ((pair.Exp as FilterOperator).Operator.CompareTo(((stack.Peek() as FilterPair).Exp as FilterOperator).Operator) > 0))
                        {
                            postfix.Add((FilterPair)stack.Pop());
                        }
                    }
                    catch
                    { 
                    }

                    // The incoming operator waits on the stack until a bracket close, a
                    // lower-ranked operator or the end sentinel releases it.
                    stack.Push(pair);
                }

                lastItem = pair;
            }
            return null;
        }

        // Convert a stack of tokens to a list of FilterItems again -- its a shame we had to parse them to tokens in the first place really....
        private List<FilterItem> ConvertPairsToItems(List<FilterPair> pairs)
        {
            // Drops the levels and keeps the postfix order that OrderPairs produced.
            List<FilterItem> items = new List<FilterItem>();
            foreach (FilterPair item in pairs)
            {
                items.Add(item.Exp);
            }

            return items;
        }
    }
}
