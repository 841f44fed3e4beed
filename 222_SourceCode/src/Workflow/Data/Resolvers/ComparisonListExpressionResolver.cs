/*
 * Checks each element of the Left array against one Right value with a comparison Operator and
 * counts the elements that pass. A ListOperator then turns that count into a boolean: All,
 * AtLeast, AtMost or None, the middle two measured against Count. Each element comparison goes
 * through GenericOperations.Evaluate, as in ComparisonExpressionResolver. All five inputs come
 * from the lazily created Properties dictionary and must be filled before OnGetValue runs.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Framework.Data;
using SourceCode.Workflow.Data.Resolvers.Properties;

namespace SourceCode.Workflow.Data.Resolvers
{
    /// <summary>
    /// Represents a resolver which can resolve a comparison list expression
    /// </summary>
    public class ComparisonListExpressionResolver : RuntimeDataResolverBase, IResolvedSimpleProperties
    {
        private static string _comparisonListExpressionResolverId = "44D1AFF7-D5E9-4708-8262-F6CD98058A6D";
        private Dictionary<string, IResolvedValue> _properties;
        
        /// <summary>
        /// The identifer for this resolver
        /// </summary>
        public override string Id
        {
            get { return _comparisonListExpressionResolverId; }
        }

        /// <summary>
        /// Resolves the value
        /// </summary>
        /// <param name="data">The Resolver Xml</param>
        /// <returns>The resolved value</returns>
        public override object OnGetValue(string data)
        {
            // All five keys are read up front, so Count must exist even for All or None. Operator
            // and ListOperator values must be non-null because ToString is called on them.
            object left = this.Properties["Left"].Value;
            object right = this.Properties["Right"].Value;
            object count = this.Properties["Count"].Value;
            string @operator = this.Properties["Operator"].Value.ToString();
            string listOperator = this.Properties["ListOperator"].Value.ToString();

            // Left must be a real array. Other collections are rejected here, and a null Left
            // throws NullReferenceException at GetType.
            if (!left.GetType().IsArray)
                throw new InvalidOperationException("List expected.");

            Array leftList = left as Array;

            // Counts the elements whose comparison returned true. Only the ListOperator switch
            // reads it.
            int successCount = 0;
            // Only the six relational operators are handled. StartsWith, EndsWith, Contains or an
            // unknown name leave successCount at 0 without an error, so All then depends on
            // whether the list is empty, and None is true.
            switch (@operator)
            {
                case "Equal":
                    foreach (object item in leftList)
                    {
                        // Null elements are skipped and not counted as passing. They still count
                        // toward leftList.Length, so [5, null, 7] GreaterThan 1 gives successCount
                        // 2 against a length of 3, and All is false.
                        if (item != null)
                        {
                            object result = GenericOperations.Evaluate(item, right, Operation.EqualTo);
                            // One uncomparable element aborts the whole evaluation with the
                            // type-mismatch error instead of being skipped.
                            if (result == null)
                            {
                                throw new InvalidOperationException(Resources.TypeMismatchExceptionMessage);
                            }
                            // Assumes Evaluate returns a boxed bool for comparison operations.
                            if ((bool)result)
                            {
                                successCount++;
                            }
                        }
                    }
                    break;
                case "NotEqual":
                    foreach (object item in leftList)
                    {
                        if (item != null)
                        {
                            // Counts the elements that differ from Right. For [1, 2, 2] NotEqual 2
                            // that is 1.
                            object result = GenericOperations.Evaluate(item, right, Operation.NotEqualTo);
                            if (result == null)
                            {
                                throw new InvalidOperationException(Resources.TypeMismatchExceptionMessage);
                            }
                            if ((bool)result)
                            {
                                successCount++;
                            }
                        }
                    }
                    break;
                case "GreaterThan":
                    foreach (object item in leftList)
                    {
                        if (item != null)
                        {
                            // Each element is the left operand. For [3, 8] GreaterThan 5, only 8
                            // passes, so successCount is 1.
                            object result = GenericOperations.Evaluate(item, right, Operation.GreaterThan);
                            if (result == null)
                            {
                                throw new InvalidOperationException(Resources.TypeMismatchExceptionMessage);
                            }
                            if ((bool)result)
                            {
                                successCount++;
                            }
                        }
                    }
                    break;
                case "GreaterThanOrEqual":
                    foreach (object item in leftList)
                    {
                        if (item != null)
                        {
                            // For [5, 4] GreaterThanOrEqual 5, only 5 passes.
                            object result = GenericOperations.Evaluate(item, right, Operation.GreaterThanOrEqual);
                            if (result == null)
                            {
                                throw new InvalidOperationException(Resources.TypeMismatchExceptionMessage);
                            }
                            if ((bool)result)
                            {
                                successCount++;
                            }
                        }
                    }
                    break;
                case "LessThan":
                    foreach (object item in leftList)
                    {
                        if (item != null)
                        {
                            // For [3, 8] LessThan 5, only 3 passes.
                            object result = GenericOperations.Evaluate(item, right, Operation.LessThan);
                            if (result == null)
                            {
                                throw new InvalidOperationException(Resources.TypeMismatchExceptionMessage);
                            }
                            if ((bool)result)
                            {
                                successCount++;
                            }
                        }
                    }
                    break;
                case "LessThanOrEqual":
                    foreach (object item in leftList)
                    {
                        if (item != null)
                        {
                            // For [5, 6] LessThanOrEqual 5, only 5 passes.
                            object result = GenericOperations.Evaluate(item, right, Operation.LessThanOrEqual);
                            if (result == null)
                            {
                                throw new InvalidOperationException(Resources.TypeMismatchExceptionMessage);
                            }
                            if ((bool)result)
                            {
                                successCount++;
                            }
                        }
                    }
                    break;
            }
            // An unrecognised ListOperator leaves this false.
            bool success = false;
            switch (listOperator)
            {
                case "All":
                    // An empty array gives 0 == 0, so All is true for an empty list, and so is
                    // None.
                    success = successCount == leftList.Length; //every item passed
                    break;
                case "AtLeast":
                    // Convert.ToInt32 parses a string Count and turns null into 0. For example, 3
                    // passes with Count "2" makes AtLeast true and AtMost false.
                    success = successCount >= Convert.ToInt32(count); //at least x passed
                    break;
                case "AtMost":
                    success = successCount <= Convert.ToInt32(count);//less than or equal to the expected count
                    break;
                case "None":
                    success = successCount == 0; //no items passed
                    break;
            }
            return success;
        }

        /// <summary>
        /// Returns a dictionary of SimpleProperty objects
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, IResolvedValue> Properties
        {
            get
            {
                // The dictionary is created once and then shared by every later read.
                if (_properties == null)
                {
                    _properties = new Dictionary<string, IResolvedValue>();
                }
                return _properties;
            }
        }
    }
}
