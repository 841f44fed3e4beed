using System;
using System.Xml;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;

namespace SourceCode.Workflow.TaskList
{
    /// <summary>
    /// Class to get filter for Smartobject from xml
    /// </summary>
    public class SmartFormsGetFilterFromXml
    {
        private XmlDocument _xmldoc;
        private SmartObject _smartObject;
        /// <summary>
        /// Xml in the form of the K2 Worklist view filter in the web part / list
        /// </summary>
        public XmlDocument IncomingXml
        {
            set
            {
                _xmldoc = value;
            }
            get
            {
                return _xmldoc;
            }
        }
        /// <summary>
        /// Smartobject to see what type of properties it has
        /// </summary>
        public SmartObject SmartobjectToInspect
        {
            set
            {
                _smartObject = value;
            }
            get
            {
                return _smartObject;
            }
        }
        /// <summary>
        /// private function to set date to format aceepted by SO
        /// </summary>
        /// <param name="ValueTextIn"></param>
        /// <returns></returns>
        private String returnDate(string ValueTextIn)
        {
            Boolean flag = false;
            string beforeFormatted = string.Empty;
            try
            {

                // Expects "year,month,day..." with the day in the first two characters of the
                // third part, e.g. "2012,3,07 00:00" gives 2012-03-07. Any parse or range failure
                // falls to the catch and the input is returned unchanged.
                int year = int.Parse(ValueTextIn.Split(',')[0]);
                int month = int.Parse(ValueTextIn.Split(',')[1]);
                // Substring(0, 2) throws when the third part is shorter than two characters, so a
                // one-digit day such as "5" is returned as raw text rather than parsed.
                int day = int.Parse(ValueTextIn.Split(',')[2].Substring(0, 2));
                DateTime bFormatted = new DateTime(year, month, day);
                // The round-trip "o" format of a date built from year, month and day yields
                // "2012-03-07T00:00:00.0000000", with no offset because the kind is unspecified.
                beforeFormatted = bFormatted.ToString("o");
                int spli = beforeFormatted.IndexOf('.');
                // Cutting at the first '.' drops the fractional seconds, leaving
                // "2012-03-07T00:00:00" as the value handed to the data object.
                beforeFormatted = beforeFormatted.Substring(0, spli);
            }
            catch (Exception)
            {
                //just the field value, put date value in
                flag = true;
            }
            // On failure the value is treated as a field value rather than a date and passed
            // through as given.
            if (flag)
            {
                beforeFormatted = ValueTextIn;
            }
            string dateToReturn = beforeFormatted;
            return dateToReturn;
        }

        /// <summary>
        /// Generate a GreaterThanAndEquals Filter
        /// </summary>
        /// <param name="Field"></param>
        /// <param name="PropType"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        private Or returnGreaterAndEquals(String Field, PropertyType PropType, string Value)
        {
            // Greater-or-equal is built as (field > value) OR (field = value), so both halves
            // share the same field, type and value.
            GreaterThan gtFilter = returnGreater(Field, PropType, Value);
            Equals eqFilter = returnEqual(Field, PropType, Value);
            Or returnOrFilter = returnOr(gtFilter, PropType, eqFilter);
            return returnOrFilter;
        }

        /// <summary>
        /// Generate a LessAndEqual Filter
        /// </summary>
        /// <param name="Field"></param>
        /// <param name="PropType"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        private Or returnLessAndEqual(String Field, PropertyType PropType, string Value)
        {
            // Mirrors the greater-or-equal case as (field < value) OR (field = value).
            LessThan gtFilter = returnLess(Field, PropType, Value);
            Equals eqFilter = returnEqual(Field, PropType, Value);
            Or returnOrFilter = returnOr(gtFilter, PropType, eqFilter);
            return returnOrFilter;
        }

        /// <summary>
        /// Generate a GreaterThan Filter
        /// </summary>
        /// <param name="Field"></param>
        /// <param name="PropType"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        private GreaterThan returnGreater(String Field, PropertyType PropType, string Value)
        {
            // The property type is applied to both sides so the value is compared as that type
            // rather than as text.
            return new GreaterThan()
            {
                Left = new PropertyExpression(Field, PropType),
                Right = new ValueExpression(Value, PropType)
            };
        }

        /// <summary>
        /// Generate a Equals Filter
        /// </summary>
        /// <param name="Field"></param>
        /// <param name="PropType"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        private Equals returnEqual(String Field, PropertyType PropType, string Value)
        {
            return new Equals()
            {
                Left = new PropertyExpression(Field, PropType),
                Right = new ValueExpression(Value, PropType)
            };
        }

        /// <summary>
        /// Generate a LessThan Filter
        /// </summary>
        /// <param name="Field"></param>
        /// <param name="PropType"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        private LessThan returnLess(String Field, PropertyType PropType, string Value)
        {
            return new LessThan()
            {
                Left = new PropertyExpression(Field, PropType),
                Right = new ValueExpression(Value, PropType)
            };
        }

        /// <summary>
        /// Generate an And Filter
        /// </summary>
        /// <param name="Left"></param>
        /// <param name="Right"></param>
        /// <returns></returns>
        private And returnAnd(LogicalFilter Left, LogicalFilter Right)
        {
            return new And()
            {
                Left = Left,
                Right = Right
            };
        }

        /// <summary>
        /// Generate an Or Filter
        /// </summary>
        /// <param name="Left"></param>
        /// <param name="PropType"></param>
        /// <param name="Right"></param>
        /// <returns></returns>
        private Or returnOr(LogicalFilter Left, PropertyType PropType, LogicalFilter Right)
        {
            // The property type parameter plays no part in the Or node; only the two child filters
            // are used.
            return new Or()
            {
                Left = Left,
                Right = Right
            };
        }

        /// <summary>
        /// Generate a StartsWith Filter
        /// </summary>
        /// <param name="Field"></param>
        /// <param name="PropType"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        private StartsWith returnStartsWith(string Field, PropertyType PropType, string Value)
        {
            return new StartsWith()
            {
                Left = new PropertyExpression(Field, PropType),
                Right = new ValueExpression(Value, PropType)
            };
        }

        /// <summary>
        /// Generate a Contains Filter
        /// </summary>
        /// <param name="Field"></param>
        /// <param name="PropType"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        private Contains returnsContains(string Field, PropertyType PropType, string Value)
        {
            return new Contains()
            {
                Left = new PropertyExpression(Field, PropType),
                Right = new ValueExpression(Value, PropType)
            };
        }

    }
}
