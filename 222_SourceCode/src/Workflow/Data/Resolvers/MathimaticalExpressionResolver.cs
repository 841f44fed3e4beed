/*
 * Aggregates the elements of the List array according to the operation named by
 * MathimaticalOperation. Sum, Average, Minimum and Maximum convert each element to double and fold
 * over them. Count uses the array length. The result is returned unconverted when ValueType is
 * String, and otherwise converted to ValueType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SourceCode.Framework.Data;

namespace SourceCode.Workflow.Data.Resolvers
{
    /// <summary>
    /// Represents a resolver which can resolve a mathimatical expression
    /// </summary>
    public class MathimaticalExpressionResolver : RuntimeDataResolverBase, IResolvedSimpleProperties
    {
        #region Public Methods

        private static string _operatorExpressionResolverId = "241A35D9-BA90-4727-9343-6FC872B1D403";
        private Dictionary<string, IResolvedValue> _properties;

        /// <summary>
        /// The identifer for this resolver
        /// </summary>
        public override string Id
        {
            get { return _operatorExpressionResolverId; }
        }

        /// <summary>
        /// Resolves the value
        /// </summary>
        /// <param name="data">The Resolver Xml</param>
        /// <returns>The resolved value</returns>
        public override object OnGetValue(string data)
        {
            // Both entries must already be in Properties, or the indexer throws
            // KeyNotFoundException.
            var mathimaticalOperation = this.Properties["MathimaticalOperation"].Value;
            var list = this.Properties["List"].Value;
            // Enum.Parse is case-sensitive here, so "sum" fails while "Sum" works. An unknown name
            // throws ArgumentException.
            var operation = (MathimaticalOperation)Enum.Parse(typeof(MathimaticalOperation), mathimaticalOperation.ToString());

            // Only a true array is accepted, and a null List throws at GetType.
            if (!list.GetType().IsArray)
                throw new Exception("List expected");

            Array realList = list as Array;
            object result = null;

            switch (operation)
            {
                case MathimaticalOperation.Sum:
                // Sum and Average share the summing loop and differ only in the final division.
                case MathimaticalOperation.Average:
                    double sum = 0.0;
                    foreach (var item in realList)
                    {
                        // Each element must convert to double. A null element throws
                        // InvalidCastException, and text such as "abc" throws FormatException.
                        var number = (double)Convert.ChangeType(item, typeof(double));
                        sum += number;
                    }
                    // For [2, 4, 9], the sum is 15 and the average is 15 / 3 = 5. An empty list
                    // averages 0.0 / 0, which is NaN.
                    if (operation == MathimaticalOperation.Average)
                        result = sum / realList.Length;
                    else
                        result = sum;
                    break;
                case MathimaticalOperation.Minimum:
                    // Starts at double.MaxValue so the first element always replaces it. An empty
                    // list returns double.MaxValue.
                    double minimum = double.MaxValue;
                    foreach (var item in realList)
                    {
                        var number = (double)Convert.ChangeType(item, typeof(double));
                        if (number < minimum)
                            minimum = number;
                    }
                    result = minimum;
                    break;
                case MathimaticalOperation.Maximum:
                    // Starts at double.MinValue, the most negative double. An empty list returns
                    // that value.
                    double maximum = double.MinValue;
                    foreach (var item in realList)
                    {
                        var number = (double)Convert.ChangeType(item, typeof(double));
                        if (number > maximum)
                            maximum = number;
                    }
                    result = maximum;
                    break;
                case MathimaticalOperation.Count:
                    // This is an int length that includes null elements. No conversion to double
                    // happens here.
                    result = realList.Length;
                    break;
            }
            // A String target gets the boxed double or int unchanged. Other targets go through
            // Convert.ChangeType, where for example an Average of 2.5 converted to Int32 rounds to
            // even and gives 2.
            if (ValueType == typeof(String))
                return result;
            else
                return Convert.ChangeType(result, ValueType);

        }

        /// <summary>
        /// Returns a dictionary of SimpleProperty objects
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, IResolvedValue> Properties
        {
            get
            {
                if (_properties == null)
                {
                    _properties = new Dictionary<string, IResolvedValue>();
                }
                return _properties;
            }
        }

        #endregion

        private enum MathimaticalOperation
        {
            /// <summary>
            /// OnGetValue parses these member names from the MathimaticalOperation property text,
            /// so renaming a member changes which inputs are accepted.
            /// </summary>
            Sum, Minimum, Maximum, Average, Count
        }
    }
}
