/*
 * Turns the filter section of an XML broker packet into a SmartObject LogicalFilter tree. Callers
 * set IncomingXml and SmartobjectToInspect first, then call ReturnFilterObject or
 * ReturnManyFilters. Both walk nodes under brokerpackage/smartobject/method/filter and read three
 * things: an operator element whose name picks the comparison, a left child naming a property, and
 * a right child holding the value. The property's type is then looked up on the SmartObject. Date
 * values are reformatted and YesNo values become 1 or 0 before GetFilter builds each comparison,
 * and the separate comparisons are joined with And nodes.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;

namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    public class SmartFormsGetFilterFromXmlManagement
    {
        /// <summary>
        /// Set through IncomingXml and read by both public builders; ReturnFilterObject throws if
        /// it is still null.
        /// </summary>
        private System.Xml.XmlDocument _xmldoc;
        /// <summary>
        /// Supplies the property type for every expression built here, so it must contain each
        /// property named in the packet's left nodes.
        /// </summary>
        private SmartObject _smartObject;

        /// <summary>
        /// Property to enable setting the incoming XMl packet
        /// </summary>
        public System.Xml.XmlDocument IncomingXml
        {
            get { return _xmldoc; }
            set { _xmldoc = value; }
        }

        /// <summary>
        /// Property to enable getting or setting the SmartObject
        /// </summary>
        public SmartObject SmartobjectToInspect
        {
            get { return _smartObject; }
            set { _smartObject = value; }
        }

        /// <summary>
        /// Builds one filter from every prop element under the packet's filter node, and returns
        /// null when there is none. A prop with exactly one child gives one comparison. A prop with
        /// several children pairs each later child with the first in an And: for children eq, gt
        /// and lt it adds And(eq, gt) and And(eq, lt). All collected results are then combined
        /// pairwise into a single And tree.
        /// </summary>
        public LogicalFilter ReturnManyFilters()
        {
            string searchPath = @"brokerpackage/smartobject/method/filter/prop";

            List<LogicalFilter> logicalFilters = new List<LogicalFilter>();
            LogicalFilter lf = null;
            string paramName = string.Empty;
            string filterName = string.Empty;
            string ValueText = string.Empty;
            And and = null;

            try
            {
                // Each match is a prop element whose child is an operator element such as eq,
                // holding left and right children; left's first child carries the property name in
                // its name attribute.
                XmlNodeList filterNodeList = IncomingXml.SelectNodes(searchPath);

                if (filterNodeList.Count > 0)
                {
                    foreach (XmlNode filterOperationNode in filterNodeList)
                    {
                        // Single operator: the operator element's own name is the filter name, and
                        // the right node's inner text is the raw value.
                        if (filterOperationNode.ChildNodes.Count == 1)
                        {
                            XmlNode children = filterOperationNode.FirstChild;
                            XmlNode childrensleft = filterOperationNode.FirstChild.SelectSingleNode("left");
                            XmlNode childrensright = filterOperationNode.FirstChild.SelectSingleNode("right");


                            filterName = string.Empty;
                            filterName = children.Name;
                            paramName = childrensleft.FirstChild.Attributes["name"].Value;
                            ValueText = childrensright.InnerText;

                            PropertyType pt = _smartObject.Properties[paramName].Type;

                            // Empty date values are passed through as they are, because returnDate
                            // expects comma-separated year, month and day.
                            if (_smartObject.Properties[paramName].Type == PropertyType.DateTime && ValueText != "")
                                ValueText = returnDate(ValueText);
                            logicalFilters.Add(GetFilter(filterName, pt, paramName, ValueText));
                        }
                        else
                        {
                            LogicalFilter filter = null;
                            // The first child's comparison is kept in filter and never added
                            // alone. Every later child is added as And(filter, its comparison), so
                            // a two-child prop yields exactly one entry.
                            for (int i = 0; i < filterOperationNode.ChildNodes.Count; i++)
                            {
                                XmlNode children = filterOperationNode.FirstChild;
                                XmlNode childrensleft = filterOperationNode.ChildNodes[i].FirstChild.SelectSingleNode("left");
                                XmlNode childrensright = filterOperationNode.ChildNodes[i].FirstChild.SelectSingleNode("right");

                                filterName = string.Empty;
                                filterName = filterOperationNode.ChildNodes[i].FirstChild.Name;
                                paramName = childrensleft.FirstChild.Attributes["name"].Value;
                                ValueText = childrensright.InnerText;

                                PropertyType pt = _smartObject.Properties[paramName].Type;

                                if (_smartObject.Properties[paramName].Type == PropertyType.DateTime && ValueText != "")
                                    ValueText = returnDate(ValueText);


                                if (i == 0)
                                {
                                    filter = GetFilter(filterName, pt, paramName, ValueText);
                                }
                                else
                                {
                                    lf = returnAnd(filter, GetFilter(filterName, pt, paramName, ValueText));
                                    logicalFilters.Add(lf);
                                }
                            }
                        }
                    }
                }

                // No prop elements means no filter, so callers get null rather than an And.
                if (filterNodeList.Count == 0)
                    return null;

                and = new And();
                if (logicalFilters != null)
                {
                    // A single collected filter is returned as it is, without wrapping.
                    if (logicalFilters.Count == 1)
                    {
                        return logicalFilters[0];
                    }
                    else
                    {
                        // The loop appends each new And to the list it is walking, and Count is
                        // read again on each pass, so pairs of pairs keep being joined. With four
                        // filters a, b, c, d it appends And(a,b), And(c,d) and then And(And(a,b),
                        // And(c,d)), and stops. With three it appends And(a,b), then And(c,
                        // And(a,b)). The last And built is the one returned.
                        for (int i = 0; i < logicalFilters.Count - 1; i = i + 2)
                        {
                            and = new And();
                            and.Left = logicalFilters[i];
                            and.Right = logicalFilters[i + 1];
                            logicalFilters.Add(and);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return and;
        }

        /// <summary>
        /// This function used to set up all the filter values from the incoming XML packet
        /// </summary>
        /// <returns>Returns a fully set up LogicalFilter object </returns>
        public LogicalFilter ReturnFilterObject()
        {
            // Unlike ReturnManyFilters, this matches every element directly under filter, not only
            // prop elements.
            string searchPath = @"brokerpackage/smartobject/method/filter/*";

            LogicalFilter logicalFilter = null;
            List<LogicalFilter> logicalFilters = null;
            try
            {
                if (IncomingXml == null)
                    throw new Exception("Incoming packet is null");

                XmlNodeList filterNode = IncomingXml.SelectNodes(searchPath);
                if (filterNode.Count != 0)
                {
                    // Several matches: each one is either an operator element holding left and
                    // right directly, or a wrapper whose first child is the operator element.
                    if (filterNode.Count > 1)
                    {

                        logicalFilters = new List<LogicalFilter>();
                        for (int i = 0; i < filterNode.Count; i++)
                        {
                            XmlNode children = filterNode[i].FirstChild;
                            XmlNode childrensleft = filterNode[i].SelectSingleNode("left");
                            XmlNode childrensright = filterNode[i].SelectSingleNode("right");

                            string filterName = string.Empty;
                            // No left directly under the match means it is a wrapper, so left,
                            // right and the filter name all come from its first child. Otherwise
                            // the match itself is the operator, and its name is reached through
                            // its first child's parent.
                            if (childrensleft == null)
                            {
                                childrensleft = filterNode[i].FirstChild.SelectSingleNode("left");
                                childrensright = filterNode[i].FirstChild.SelectSingleNode("right");
                                filterName = children.Name;
                            }
                            else
                            {
                                filterName = children.ParentNode.Name;
                            }
                            string ValueText = childrensright.InnerText;
                            string paramName = childrensleft.FirstChild.Attributes["name"].Value;

                            if (_smartObject.Properties[paramName].Type == PropertyType.DateTime && ValueText != "")
                                ValueText = returnDate(ValueText);

                            PropertyType pt = _smartObject.Properties[paramName].Type;

                            logicalFilters.Add(GetFilter(filterName, pt, paramName, ValueText));
                        }
                    }
                    else
                    {
                        logicalFilters = new List<LogicalFilter>();
                        // One match: these three XPath lookups assume the first element under
                        // filter is itself the operator, holding left and right.
                        XmlNode children = IncomingXml.SelectSingleNode("brokerpackage/smartobject/method/filter/*");
                        XmlNode childrensleft = IncomingXml.SelectSingleNode("brokerpackage/smartobject/method/filter/*/left");
                        XmlNode childrensright = IncomingXml.SelectSingleNode("brokerpackage/smartobject/method/filter/*/right");
                        string filterName = children.Name;
                        string ValueText = childrensright.InnerText;
                        string paramName = childrensleft.FirstChild.Attributes["name"].Value;

                        PropertyType pt = _smartObject.Properties[paramName].Type;
                        if (_smartObject.Properties[paramName].Type == PropertyType.DateTime && ValueText != "")
                            ValueText = returnDate(ValueText);

                        logicalFilters.Add(GetFilter(filterName, pt, paramName, ValueText));
                    }
                }

                // Filters are folded left to right, so a, b, c become And(And(a, b), c).
                // logicalFilters stays null when nothing matched, which leaves the result null.
                if (logicalFilters != null)
                {
                    logicalFilter = logicalFilters[0];
                    for (int i = 1; i < logicalFilters.Count; i++)
                        logicalFilter = returnAnd(logicalFilter, logicalFilters[i]);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return logicalFilter;
        }

        /// <summary>
        /// Rewrites a value of the form year,month,day... into the round-trip format cut at the
        /// first dot. The time part is always midnight and the fraction is dropped, giving
        /// yyyy-MM-ddT00:00:00. Only the first two characters of the third part are read as the
        /// day, so the day must be written with two digits. Any parse, range or length failure
        /// returns the input unchanged.
        /// </summary>
        private string returnDate(string ValueTextIn)
        {
            string ValueText = string.Empty;
            bool throwException = false;
            string returnValue = string.Empty;
            try
            {
                int year = int.Parse(ValueTextIn.Split(',')[0]);
                int month = int.Parse(ValueTextIn.Split(',')[1]);
                int day = int.Parse(ValueTextIn.Split(',')[2].Substring(0, 2));

                DateTime dt = new DateTime(year, month, day);
                returnValue = dt.ToString("o");
                int index = returnValue.IndexOf('.');
                returnValue = returnValue.Substring(0, index);
            }
            catch (Exception)
            {
                throwException = true;
            }

            if (throwException)
                returnValue = ValueTextIn;

            return returnValue;
        }

        /// <summary>
        /// Maps a YesNo value to 1 when isBooleanYes accepts it and to 0 otherwise. Null also
        /// yields 0: isBooleanYes returns false because lowercasing null throws inside its try and
        /// the exception is caught.
        /// </summary>
        private int returnYesNo(string value)
        {
            int i_Value = 0;
            bool b_Value = isBooleanYes(value);
            if (value == null)
                return 0;
            if (b_Value == true)
                i_Value = 1;
            else
                i_Value = 0;

            return i_Value;
        }

        /// <summary>
        /// A value counts as yes when the resource lookup for its lowercased form returns a
        /// non-null string. An empty string, a null result or any exception from the lookup counts
        /// as no.
        /// </summary>
        private bool isBooleanYes(string value)
        {
            bool _return = false;
            string _value = string.Empty;
            if (value != "")
            {
                try
                {
                    if (Resources.GetAvailableResources().GetString(value.ToLower()) != null)
                        _return = true;
                }
                catch (Exception)
                {
                    _return = false;
                }
            }
            return _return;
        }


        /// <summary>
        /// This function will return the correct type of filter to be used in the smartobject list filter objects.
        /// </summary>
        /// <param name="FilterName">Takes the filter name which is used in the incoming XML: i.e.: "lteq"</param>
        /// <param name="Field">The field name that this filter would apply to</param>
        /// <param name="Value">The actual filter value to be used. eg: "200". This can be in text format</param>
        /// <returns>Returns a LogicalFilter object (based on the type of filter recognised from the incoming filter XML)</returns>
        public LogicalFilter GetFilter(string FilterName, PropertyType PropertyT, string Field, string Value)
        {
            // YesNo values are replaced by 1 or 0 before any comparison is built, so the value
            // expressions compare against those digits.
            if (PropertyT == PropertyType.YesNo)
            {
                Value = returnYesNo(Value).ToString();
            }

            // The filter name is the XML operator element's name and is matched case-sensitively.
            // Anything else, such as EQ, throws with the errUFilter resource text.
            switch (FilterName)
            {
                case "gteq":
                    return returnGreaterAndEquals(Field, PropertyT, Value);
                case "lteq":
                    return returnLessAndEqual(Field, PropertyT, Value);
                case "gt":
                    return returnGreater(Field, PropertyT, Value);
                case "lt":
                    return returnLess(Field, PropertyT, Value);
                case "eq":
                    return returnEqual(Field, PropertyT, Value);
                case "startswith":
                    return returnStartsWith(Field, PropertyT, Value);
                case "contains":
                    return returnsContains(Field, PropertyT, Value);
                default:
                    throw new Exception(Resources.GetAvailableResources().GetString("errUFilter"));
            }
        }

        /// <summary>
        /// Greater-or-equal has no single node here, so it is built as Or(GreaterThan, Equals) over
        /// the same property and value; returnLessAndEqual does the same with LessThan.
        /// </summary>
        private Or returnGreaterAndEquals(string Field, PropertyType PropType, string Value)
        {
            GreaterThan gt = returnGreater(Field, PropType, Value);
            Equals eq = returnEqual(Field, PropType, Value);
            return this.returnOr(gt, PropType, eq);
        }

        private Or returnLessAndEqual(string Field, PropertyType PropType, string Value)
        {
            LessThan lt = returnLess(Field, PropType, Value);
            Equals eq = returnEqual(Field, PropType, Value);
            return this.returnOr(lt, PropType, eq);
        }

        /// <summary>
        /// Each comparison node takes the property on the left and the value on the right, and both
        /// are typed with the same property type.
        /// </summary>
        private GreaterThan returnGreater(string Field, PropertyType PropType, string Value)
        {
            GreaterThan gt = new GreaterThan();
            gt.Left = new PropertyExpression(Field, PropType);
            gt.Right = new ValueExpression(Value, PropType);
            return gt;
        }

        private Equals returnEqual(string Field, PropertyType PropType, string Value)
        {
            Equals eq = new Equals();
            eq.Left = new PropertyExpression(Field, PropType);
            eq.Right = new ValueExpression(Value, PropType);
            return eq;
        }

        private LessThan returnLess(string Field, PropertyType PropType, string Value)
        {
            LessThan lt = new LessThan();
            lt.Left = new PropertyExpression(Field, PropType);
            lt.Right = new ValueExpression(Value, PropType);
            return lt;
        }

        /// <summary>
        /// Joins two filters so that both must hold; ReturnFilterObject folds its list with it, and
        /// ReturnManyFilters uses it for multi-child props.
        /// </summary>
        private And returnAnd(LogicalFilter Left, LogicalFilter Right)
        {
            And and = new And();
            and.Left = Left;
            and.Right = Right;
            return and;
        }

        private Or returnOr(LogicalFilter Left, SourceCode.SmartObjects.Client.PropertyType PropType, LogicalFilter Right)
        {
            Or or = new Or();
            or.Left = Left;
            or.Right = Right;
            return or;
        }

        private StartsWith returnStartsWith(string Field, PropertyType PropType, string Value)
        {
            StartsWith sw = new StartsWith();
            sw.Left = new PropertyExpression(Field, PropType);
            sw.Right = new ValueExpression(Value, PropType);
            return sw;
        }

        private Contains returnsContains(string Field, PropertyType PropType, string Value)
        {
            Contains sw = new Contains();
            sw.Left = new PropertyExpression(Field, PropType);
            sw.Right = new ValueExpression(Value, PropType);
            return sw;
        }
    }
}
